/*
 * Runs a fixed list of action definitions against list items. It gets its placeholder, column data
 * and connector providers through the ActionsExecutor base, and the action list and history logger
 * through its own constructor.
 */
using Microsoft.SharePoint.Client;
using zenririx.CSOM.ColumnDataRetrievers;
using zenririx.PartnerPortal.Connectors.ConnectorData;
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPApps.Common.ServerActions.Models;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions
{
    public class GenericActionsExecutor : ActionsExecutor
    {
        /// <summary>
        /// Top-level actions supplied at construction; the list is stored as it is and is never
        /// replaced, so every item runs against this same list.
        /// </summary>
        private readonly List<BaseActionData> _actionsTreeRoot;
        private readonly IActionHistoryLogger _historyLogger;

        public GenericActionsExecutor(List<BaseActionData> actions, IActionHistoryLogger historyLogger,
                                      PlaceHoldersContextsProvider placeHoldersProvider,
                                      ColumnDataRetriversProvider columnDataRetriversProvider,
                                      IConnectorDataProvider connectorsDataProvider
                                      )
            : base(placeHoldersProvider, columnDataRetriversProvider, connectorsDataProvider)
        {
            _actionsTreeRoot = actions;
            _historyLogger = historyLogger;
        }

        public List<BaseActionData> ActionsTree => _actionsTreeRoot;

        public IActionHistoryLogger HistoryLogger => _historyLogger;

        /// <summary>
        /// Overrides the per-item hook of ActionsExecutor. It builds a new ListItemValuesProvider
        /// around the current item, passes it to the base ProceedItemActionsExecutionAsync together
        /// with the action list, the placeholder model and the history logger, and returns that
        /// boolean unchanged.
        /// </summary>
        protected override async Task<bool> ProceedItemExecutionAsync(ListItem item, EvaluatePlaceholderModel evaluatePlaceholderModel)
        {
            var proceed = await ProceedItemActionsExecutionAsync(this.ActionsTree, item, evaluatePlaceholderModel, new ListItemValuesProvider(item), this.HistoryLogger);

            return proceed;
        }
    }
}
