/*
 * Adds an ID "In" filter to the triggering action's CAML view, limiting it to chosen item ids, and
 * splits that filter into views of at most 100 ids. EnsureItemsToProcess must be called before
 * GetBatchEnumerator, which reads the filter's values. The Metadata tag lets each cloned view find
 * its copy of the filter.
 */
using zenririx.SPApps.Common.CamlQuery;
using zenririx.SPApps.Common.CamlQuery.CAML;
using zenririx.SPApps.Common.CamlQuery.Common;
using zenririx.SPApps.Common.CamlQuery.Delimiters;
using zenririx.SPApps.Common.CamlQuery.Filters;
using zenririx.SPApps.Common.CamlQuery.Models;
using zenririx.SPApps.Common.CamlQuery.Orderings;
using zenririx.SPApps.Common.CamlQuery.Queries;
using zenririx.SPNotifications.Common.CAML;
using zenririx.SPNotifications.Common.ListExtensions;
using zenririx.SPNotifications.Common.TriggeringActions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.TriggeredActions.CAML
{
    public class TriggeredActionCamlConfiguration : TriggeringActionCamlConfiguration
    {
        private InFilter _itemsInFilter;

        public TriggeredActionCamlConfiguration(CamlConfigurationModel camlConfigurationModel) : base(camlConfigurationModel)
        {
        }

        /// <summary>
        /// With no existing filter, the In filter stands alone; otherwise both are combined under
        /// an And, so items must match the original condition too.
        /// </summary>
        private FilterElement AddItemsToProcessFilter(FilterElement fe)
        {
            _itemsInFilter = new InFilter
            {
                FieldRef = new FieldRef { Name = "ID" },
                Values = new List<ExpectedValue>(),
                
                Metadata = "Microsoft.Office.Server.Search.REST"
            };

            if (fe == null)
                return _itemsInFilter;

            return new AndFilter { FilterElements = new[] { fe, _itemsInFilter } };
        }

        /// <summary>
        /// The first call creates the Where clause if needed and installs the filter; later calls
        /// only append ids as Counter values, so a repeated id is added twice.
        /// </summary>
        public void EnsureItemsToProcess(List<int> itemIDs)
        {
            if (_itemsInFilter == null)
            {
                View.Query.Where = View.Query.Where ?? new WhereFilter();
                View.Query.Where.FilterElement = AddItemsToProcessFilter(View.Query.Where.FilterElement);
            }

            foreach (var itemId in itemIDs)
            {
                _itemsInFilter.Values.Add(new ExpectedValue { Type = "Counter", Value = itemId.ToString() });
            }
        }

        /// <summary>
        /// Each view is a clone whose In filter holds the next 100 ids. For 250 ids, processed goes
        /// 0, 100, 200, giving views of 100, 100 and 50 ids, and stops at 300.
        /// </summary>
        public override IEnumerator<View> GetBatchEnumerator()
        {
            var processed = 0;
            while (processed < _itemsInFilter.Values.Count)
            {
                var itemIDsToProcess = _itemsInFilter.Values.Skip(processed).Take(100).ToList();
                var newView = (View)View.Clone();
                newView.Query.Where.FindFilterElements<InFilter>().First(f => f.Metadata == "Microsoft.Office.Server.Search.REST")
                    .Values = itemIDsToProcess;
                yield return newView;
                processed += 100;
            }
        }
    }
}
