using System;
using System.Linq.Expressions;
using Microsoft.SharePoint.Client;

namespace zenririx.CSOM.DataProviders
{
    // Written from its caller (019's LoopListItemsBatchValueLoader, the loop placeholders of document generation).
    public partial class ListItemsDataProvider
    {
        /// <summary>
        /// One page of the view query on the list with that id, from the given position, with the item properties
        /// the retrievals name loaded as well (none: the default item properties). normalizeCaml runs the query
        /// through 017's CAML normalization first, as the other GetListItems overload does.
        /// </summary>
        public ListItemCollection GetListItems(Guid listId, string viewXml, ListItemCollectionPosition position, Expression<Func<ListItemCollection, object>>[] retrievals, bool normalizeCaml)
        {
            if (normalizeCaml && !string.IsNullOrEmpty(viewXml))
            {
                var normalizedView = zenririx.SPApps.Common.CamlQuery.CAML.View.GetFromCaml(viewXml);
                if (normalizedView != null)
                {
                    normalizedView.NormalizeEx(Context);
                    viewXml = normalizedView.GetCAML();
                }
            }
            if (retrievals == null || retrievals.Length == 0)
            {
                return GetListItems(listId, viewXml, position);
            }
            var camlQuery = new CamlQuery
            {
                ViewXml = viewXml,
                ListItemCollectionPosition = position
            };
            var listItems = Web.Lists.GetById(listId).GetItems(camlQuery);
            Context.Load(listItems);
            Context.Load(listItems, retrievals);
            Context.ExecuteQuery();
            return listItems;
        }
    }
}
