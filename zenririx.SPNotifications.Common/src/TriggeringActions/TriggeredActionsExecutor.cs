/*
 * Runs the configured triggered actions against each list item. For each action whose trigger type
 * fits the item's version state, it asks the batch loader for that item's field value providers.
 * It then executes the action's tree once per provider, wrapped in started and completed history
 * entries. A failed run marks the overall result false, but the remaining runs and actions still
 * execute.
 */
using Microsoft.SharePoint.Client;
using zenririx.CSOM.ColumnDataRetrievers;
using zenririx.CSOM.DataProviders;
using zenririx.Common.ServiceData.TriggeringActions.TriggeredActions;
using zenririx.PartnerPortal.Connectors.ConnectorData;
using zenririx.SPApps.Common.ServerActions;
using zenririx.SPApps.Common.ServerActions.Models;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation;
using zenririx.SPNotifications.Common.TriggeringActions.Logger.TriggeredActions;
using System;
using System.Threading.Tasks;

namespace zenririx.SPNotifications.Common.TriggeringActions
{
    public class TriggeredActionsExecutor : ActionsExecutor
    {
        private readonly TriggeredActionsBatchValueLoader _batchItemsLoader;
        private TriggeredActionRunInfo[] _triggeredActionsRefs;
        private TimeZoneProvider _timeZoneProvider;
        public TriggeredActionsExecutor(TriggeredActionsBatchValueLoader batchItemsLoader, TriggeredActionRunInfo[] triggeredActionsRefs,
            PlaceHoldersContextsProvider placeHoldersProvider, ColumnDataRetriversProvider columnDataRetriversProvider, IConnectorDataProvider connectorsDataProvider, TimeZoneProvider timeZoneProvider) :
            base(placeHoldersProvider, columnDataRetriversProvider, connectorsDataProvider)
        {
            this._batchItemsLoader = batchItemsLoader;
            this._triggeredActionsRefs = triggeredActionsRefs;
            _timeZoneProvider = timeZoneProvider;
        }

        private TriggeredActionsBatchValueLoader BatchItemsLoader()
        {
            return _batchItemsLoader;
        }
        /// <summary>
        /// The result is true only if every run of every matching action succeeded. With no
        /// matching actions it is true.
        /// </summary>
        protected override async Task<bool> ProceedItemExecutionAsync(ListItem item, EvaluatePlaceholderModel evaluatePlaceholderModel)
        {
            bool allActionsResult = true;
            var triggeredActionsRefs = _triggeredActionsRefs;

            foreach (var triggeredActionRef in triggeredActionsRefs)
            {
                if (this.IsInEditMode(item, triggeredActionRef.Trigger))
                {
                    IActionHistoryLogger triggeredActionHistoryLogger = new TriggeredActionHistoryLogger(triggeredActionRef.TriggeredActionEntity);
                    triggeredActionHistoryLogger.LogStarted();

                    var itemFieldValueProviders = this.BatchItemsLoader().BuildItemFieldValuesProvider(item, triggeredActionRef.Trigger, this._timeZoneProvider);
                    // The action tree runs once per provider, so an Edited change spanning three
                    // loaded versions runs it twice. With zero providers, nothing runs, but
                    // started and completed are still logged.
                    for (int i = 0; i < itemFieldValueProviders.Count; i++)
                    {
                        var currentActionResult = await this.ProceedItemActionsExecutionAsync(triggeredActionRef.ActionsTree, item, evaluatePlaceholderModel, itemFieldValueProviders[i], triggeredActionHistoryLogger);
                        if (currentActionResult == false)
                        {
                            allActionsResult = false;
                        }
                    }
                    triggeredActionHistoryLogger.LogCompleted();
                }
            }
            return allActionsResult;
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||. An item at UI version 0.1 whose label does not start
        /// with "Deleted" matches only FileSaved triggers. Any other item, including one with a
        /// deleted label, matches FileSavedNewFile or Edited triggers.
        /// </summary>
        private bool IsInEditMode(ListItem s, TriggerType triggerType)
        {
            bool isEditMode = this.IsEditMode(s);
            bool isDeleteMode = this.IsDeleteMode(s);
            return isEditMode && !isDeleteMode && (((int)triggerType & (int)TriggerType.FileSaved) == (int)TriggerType.FileSaved)
                    || (!isEditMode || isDeleteMode) && (((int)triggerType & (int)TriggerType.FileSavedNewFile) == (int)TriggerType.FileSavedNewFile
                                                               || ((int)triggerType & (int)TriggerType.Edited) == (int)TriggerType.Edited);
        }

        /// <summary>
        /// Compares the string form exactly with "0.1". A missing field or a null value counts as
        /// false.
        /// </summary>
        private bool IsEditMode(ListItem s)
        {
            bool isEditMode = false;
            if (s.FieldValues.TryGetValue(TriggerringActionsFieldConstants.FIELD_UIVersionNumber, out object editModeValue))
            {
                isEditMode = editModeValue != null && editModeValue.ToString() == "0.1";
            }
            return isEditMode;
        }

        /// <summary>
        /// True when the version label field is present and its text starts with "Deleted". A
        /// missing or null value gives false.
        /// </summary>
        private bool IsDeleteMode(ListItem s)
        {
            bool isEditMode = false;
            if (s.FieldValues.TryGetValue((TriggerringActionsFieldConstants.FIELD_UIVersionLabel), out object editModeValue))
            {
                isEditMode = editModeValue != null && editModeValue.ToString().StartsWith("Deleted");
            }
            return isEditMode;
        }
    }
}
