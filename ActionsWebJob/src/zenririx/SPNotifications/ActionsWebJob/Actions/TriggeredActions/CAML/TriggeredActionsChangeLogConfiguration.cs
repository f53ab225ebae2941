/*
 * Collects list items a change log reports as added or updated, each with all trigger flags seen
 * for it, and turns those matching requested trigger types into batched CAML views filtered on
 * item ID. Callers record changes with AddItemToProcess and pick items with
 * SetFilterByTriggerType. They read per-item flags with GetWebHookTriggerTypeByItemId while
 * enumerating views from GetBatchEnumerator. The item map is the state these calls share.
 */
namespace zenririx.SPNotifications.ActionsWebJob.Actions.TriggeredActions.CAML
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using zenririx.Common.ServiceData.TriggeringActions.TriggeredActions;
    using zenririx.SPApps.Common.CamlQuery.CAML;
    using zenririx.SPApps.Common.CamlQuery.Filters;
    using zenririx.SPApps.Common.CamlQuery.Models;
    using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.CAML;
    using Microsoft.SharePoint.Client;
    using View = zenririx.SPApps.Common.CamlQuery.CAML.View; // the CAML view, as in the base ChangeLogConfiguration

    public class TriggeredActionsChangeLogConfiguration : ChangeLogConfiguration
    {
        /// <summary>
        /// Item ID mapped to every trigger type recorded for it, OR-ed together.
        /// </summary>
        private Dictionary<int, TriggerType> modifiedItems;

        public TriggeredActionsChangeLogConfiguration(CamlConfigurationModel camlConfigurationModel, bool shouldProcessFolders)
            : base(camlConfigurationModel)
        {
            ModifiedItems = new Dictionary<int, TriggerType>();
            // RecursiveAll also returns folders and items inside subfolders; Recursive returns
            // items inside subfolders but leaves folders out.
            View.Scope = shouldProcessFolders ? "RecursiveAll" : "Recursive";
        }

        private Dictionary<int, TriggerType> ModifiedItems
        {
            get
            {
                return modifiedItems;
            }

            set
            {
                modifiedItems = value;
            }
        }

        protected override void SetFilters()
        {
            View.Query.Where = View.Query.Where ?? new WhereFilter();
            // Makes sure a Where clause exists before replacing its filter element with what
            // GetFilter builds from the current one.
            View.Query.Where.FilterElement = GetFilter(View.Query.Where.FilterElement);
        }

        /// <summary>
        /// Adds an item's ID when its flags share any bit with the requested types. An item
        /// recorded only as created is also added when the request includes Moderated, so the
        /// moderated-on-create check in ExecutionsManager can still see it.
        /// </summary>
        public void SetFilterByTriggerType(TriggerType triggerTypes)
        {
            foreach (var item in ModifiedItems)
            {
                if ((item.Value & triggerTypes) != 0)
                {
                    AddValue(item.Key);
                }
                else if ((item.Value & TriggerType.Created) != 0
                         && (triggerTypes & TriggerType.Moderated) == TriggerType.Moderated)
                {
                    AddValue(item.Key);
                }
            }
        }

        /// <summary>
        /// Returns None for an ID that was never recorded.
        /// </summary>
        public TriggerType GetWebHookTriggerTypeByItemId(int itemId)
        {
            var webHookTriggerType = TriggerType.None;

            if (ModifiedItems.TryGetValue(itemId, out var webHookAction))
            {
                webHookTriggerType = webHookAction;
            }

            return webHookTriggerType;
        }
        /// <summary>
        /// Repeated changes to one item accumulate: an Add then an Update for item 5 leaves both
        /// Created and Modified set. Any other change type throws NotSupportedException before the
        /// map is touched.
        /// </summary>
        public void AddItemToProcess(int itemId, ChangeType changeType)
        {
            var currentTriggerType = TriggerType.None;
           
            switch (changeType)
            {
                case ChangeType.Add:
                    currentTriggerType = TriggerType.Created;
                    break;
                case ChangeType.Update:
                    currentTriggerType = TriggerType.Modified;
                    break;
                default:
                    throw new NotSupportedException();
            }

            if (!ModifiedItems.ContainsKey(itemId))
            {
                ModifiedItems.Add(itemId, currentTriggerType);
            }
            else
            {
                ModifiedItems[itemId] |= currentTriggerType;
            }
        }

        public override IEnumerator<View> GetBatchEnumerator()
        {
            // Split the values into batches of 60 for the 'In' filter
            for (var i = 0; i < filter.Values.Count; i += 60)
            {
                // With 130 values the loop starts at 0, 60 and 120 and yields views holding 60, 60
                // and 10 IDs.
                var values = filter.Values.Skip(i).Take(60).ToList();
                var clonedView = (View)View.Clone();
                // Each batch fills the ID In filter of its own cloned view, matched by the same
                // metadata as filter; First throws if the view has no such filter.
                clonedView.Query.Where.FindFilterElements<InFilter>().First(x => x.FieldRef?.Name == "ID" && x.Metadata == filter.Metadata).Values = values;

                yield return clonedView;
            }
        }
    }
}
