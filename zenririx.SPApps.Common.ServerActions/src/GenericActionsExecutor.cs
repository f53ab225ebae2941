/*
 * Runs a fixed list of action definitions against list items as an ActionsExecutor. The
 * placeholder, column-retriever and connector providers go to the base class, while the action
 * tree and history logger stay here. For each item, the override hands the whole ActionsTree, the
 * item, its placeholder model, a ListItemValuesProvider for that item, the history logger and the
 * current cancellation token to the inherited ProceedItemActionsExecutionAsync.
 */
using Microsoft.SharePoint.Client;
using zenririx.CSOM.ColumnDataRetrievers;
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPApps.Common.ServerActions.Models;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders;
using zenririx.PartnerPortal.Connectors.ConnectorData;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions
{
    public class GenericActionsExecutor : ActionsExecutor
    {
        private readonly List<BaseActionData> actionsTree;
        private readonly IActionHistoryLogger historyLogger;
        /// <summary>
        /// Not readonly and read again at each item call, so a token assigned before a run applies
        /// to every later item. Left unset, it is the default token, which never cancels.
        /// </summary>
        private CancellationToken cancellationToken;
        public GenericActionsExecutor(List<BaseActionData> actions, IActionHistoryLogger historyLogger, PlaceHoldersContextsProvider placeHoldersProvider,
                                      ColumnDataRetriversProvider columnDataRetriversProvider, IConnectorDataProvider connectorsDataProvider)
            : base(placeHoldersProvider, columnDataRetriversProvider, connectorsDataProvider)
        {
            actionsTree = actions;
            this.historyLogger = historyLogger;
        }
        public List<BaseActionData> ActionsTree
        {
            get
            {
                return actionsTree;
            }
        }
        public IActionHistoryLogger HistoryLogger
        {
            get
            {
                return historyLogger;
            }
        }
        public CancellationToken CancellationToken
        {
            get
            {
                return cancellationToken;
            }

            set
            {
                cancellationToken = value;
            }
        }

        protected override async Task<bool> ProceedItemExecutionAsync(ListItem item, EvaluatePlaceholderModel evaluatePlaceholderModel)
        {
            // A new ListItemValuesProvider is created for every item, so column values are never
            // carried over from one item to the next.
            return await ProceedItemActionsExecutionAsync(this.ActionsTree, item, evaluatePlaceholderModel, new ListItemValuesProvider(item), this.HistoryLogger, this.CancellationToken);
        }
    }
}
