/*
 * Holds the inputs for one batch list-items load: the list id, a CAML query string, a paging
 * position and two switches. Position can be given directly as a ListItemCollectionPosition, or
 * built from an item id through SetPosition, which the int constructor uses.
 */
using System;
using Microsoft.SharePoint.Client;

namespace zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation
{
    public class BatchListItemsParameters
    {
        /// <summary>
        /// Leaves every default in place: both switches are true and Position is null.
        /// </summary>
        public BatchListItemsParameters()
        {
        }

        public BatchListItemsParameters(Guid listId, string xml,
            ListItemCollectionPosition position)
        {
            this.ListId = listId;
            this.Xml = xml;
            this.Position = position;
        }

        public BatchListItemsParameters(Guid listId, string xml, int position)
        {
            this.ListId = listId;
            this.Xml = xml;
            this.SetPosition(position);
        }

        /// <summary>
        /// A null id sets Position to null. Any other value builds a paging string from it; for
        /// example, 42 gives "Paged=TRUE&amp;p_ID=42".
        /// </summary>
        public void SetPosition(int? position)
        {
            this.Position = !position.HasValue ? null : new ListItemCollectionPosition
            {
                PagingInfo = $"Paged=TRUE&p_ID={position}"
            };
        }

        public bool PopulateValues { get; set; } = true;

        /// <summary>
        /// Id of the list to load values
        /// </summary>
        public Guid ListId { get; set; }

        /// <summary>
        /// Caml query to load values
        /// </summary>
        public string Xml { get; set; }

        /// <summary>
        /// Should we use batches logic while load values?
        /// </summary>
        public bool UseBatchLoading { get; set; } = true;

        /// <summary>
        /// Null by default, so no paging position is set until a constructor or SetPosition assigns
        /// one.
        /// </summary>
        public ListItemCollectionPosition Position { get; set; } = null;
    }
}
