/*
 * Narrows a CAML view to a chosen set of item IDs and hands the view out in groups. The first
 * AddValue call installs an ID In filter into the view. Any existing where clause is joined to
 * that filter with AND. Each later distinct ID is appended to both the ID list and the filter's
 * values. GetBatchEnumerator then clones the view once per 100 IDs, so no single query carries the
 * full set. IDs marked for delete are kept in a separate list and never reach the filter.
 */
using zenririx.SPApps.Common.CamlQuery.CAML;
using zenririx.SPApps.Common.CamlQuery.Common;
using zenririx.SPApps.Common.CamlQuery.Configurations;
using zenririx.SPApps.Common.CamlQuery.Filters;
using zenririx.SPApps.Common.CamlQuery.Models;
using System.Collections.Generic;
using System.Linq;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.CAML
{
    public class ChangeLogConfiguration : BaseActionCamlConfiguration
    {
        /// <summary>
        /// Null until the first AddValue; HasItemsForRetreiving and GetBatchEnumerator read it, so
        /// AddValue must come first.
        /// </summary>
        protected InFilter filter;
        private List<int> itemIDs;
        private readonly List<int> _idsForDelete;

        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        private string _changeToken = string.Empty;

        public ChangeLogConfiguration(CamlConfigurationModel camlConfigurationModel) : base(camlConfigurationModel)
        {
            _idsForDelete = new List<int>();
            itemIDs = new List<int>();
        }

        public string ChangeToken
        {
            get => _changeToken;
            set => _changeToken = value;
        }

        public List<int> IDsForDelete => _idsForDelete;

        private List<int> GetIDsOfItemsForRetreiving()
        {
            return itemIDs;
        }

        protected virtual void SetFilters()
        {
            // Creates the where clause if the view has none, so GetFilter may receive a null
            // element.
            View.Query.Where = View.Query.Where ?? new WhereFilter();

            View.Query.Where
                .FilterElement = GetFilter(View.Query.Where.FilterElement);
        }

        protected FilterElement GetFilter(FilterElement whereFilter)
        {
            filter = new InFilter
            {
                FieldRef = new FieldRef
                {
                    Name = "ID"
                },
                Values = new List<ExpectedValue>(),
                Metadata = "List"
            };

            // With no prior condition, the ID filter becomes the whole where clause.
            if (whereFilter == null)
                return filter;

            return new AndFilter()
            {
                FilterElements = new[]
                    { whereFilter, filter}
        };
        }

        public void AddValue(int id)
        {
            if (filter == null)
                SetFilters();

            // Duplicates are ignored, so the filter holds each ID once and batch sizes count
            // distinct IDs.
            if (GetIDsOfItemsForRetreiving().Contains(id))
                return;

            GetIDsOfItemsForRetreiving().Add(id);
            filter.Values.Add(new ExpectedValue()
            {
                Type = "Integer",
                Value = id.ToString()
            });
        }

        public bool HasItemsForRetreiving()
        {
            return filter != null && filter.Values.Count > 0;
        }

        public List<int> GetItemIDs()
        {
            return GetIDsOfItemsForRetreiving();
        }

        /// <summary>
        /// Only records the ID; the ID is not removed from the retrieval list or the filter.
        /// </summary>
        internal void MarkForDelete(int itemId)
        {
            IDsForDelete.Add(itemId);
        }

        /// <summary>
        /// Yields ceil(count / 100) views; for 250 IDs that is three views with 100, 100 and 50
        /// IDs, and no views for zero IDs.
        /// </summary>
        public virtual IEnumerator<View> GetBatchEnumerator()
        {
            var valuesCount = filter.Values.Count;

            for (int i = 0; i < valuesCount; i += 100)
            {
                // Skip and Take keep the order in which the IDs were added.
                var values = filter.Values.Skip(i).Take(100).ToList();

                var newView = (View)View.Clone();
                // Swaps the IDs of the ID In filter in the clone for this group's IDs; the
                // shared view is left untouched.
                newView.Query.Where.FindFilterElements<InFilter>()
                    .First(t => t.FieldRef?.Name == filter.FieldRef.Name && t.Metadata == filter.Metadata).Values = values;

                yield return newView;
            }
        }
    }
}
