/*
 * Runs a list of actions against SharePoint list items, one item at a time, for every CAML view
 * the caller supplies. ExecuteActionsAsync hooks a handler onto the batch loader's ProcessItems
 * event, then feeds each view's CAML to the loader. The handler passes each loaded item to the
 * abstract ProceedItemExecutionAsync and counts the results. ProceedItemActionsExecutionAsync is
 * the per-item run a derived class can use: it gives the item fresh variable and output storage,
 * builds data source values, then hands the actions to an ExecuteActionsRunner. ExecutionContext
 * must be set before ExecuteActionsAsync runs, because both the handler and the per-item run read
 * it.
 */
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPApps.Common.ServerActions.Models;
using zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation;
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.CamlQuery.CAML;
using System.Threading;
using zenririx.SPApps.Common.ServerActions.Managers;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.CSOM.ColumnDataRetrievers;
using zenririx.PartnerPortal.Connectors.ConnectorData;
using View = zenririx.SPApps.Common.CamlQuery.CAML.View;


namespace zenririx.SPApps.Common.ServerActions
{
    public abstract class ActionsExecutor
    {
        private ExecutionContext _executionContext;
        private IActionListItemsVersionHandler _listItemVersionHandler;

        private readonly PlaceHoldersContextsProvider _placeHoldersProvider;
        private readonly ColumnDataRetriversProvider _columnDataRetriversProvider;
        private IConnectorDataProvider _connectorDataProvider;

        /// <summary>
        /// Result of the latest per-item run. It is true after the actions finished without an
        /// exception. On a requested cancellation it tells whether the runner had already started
        /// an action. It is false after any other failure.
        /// </summary>
        private bool _cancelledItemActionCStarted;

        public ActionsExecutor(PlaceHoldersContextsProvider placeHoldersProvider,
            ColumnDataRetriversProvider columnDataRetriversProvider,
            IConnectorDataProvider connectorsDataProvider)
        {
            _placeHoldersProvider = placeHoldersProvider;
            _columnDataRetriversProvider = columnDataRetriversProvider;
            ConnectorDataProvider = connectorsDataProvider;

        }

        /// <summary>
        /// The constructor does not set this. It must be assigned before ExecuteActionsAsync, whose
        /// handler reads TenantId, WebUrl and SolutionId from it, and
        /// ProceedItemActionsExecutionAsync reads its ClientContext.
        /// </summary>
        public ExecutionContext ExecutionContext { get => _executionContext; set => _executionContext = value; }
        public IActionListItemsVersionHandler ListItemVersionHandler { get => _listItemVersionHandler; set => _listItemVersionHandler = value; }

        public PlaceHoldersContextsProvider PlaceHoldersProvider => _placeHoldersProvider;

        public ColumnDataRetriversProvider ColumnDataRetriversProvider => _columnDataRetriversProvider;

        public IConnectorDataProvider ConnectorDataProvider { get => _connectorDataProvider; set => _connectorDataProvider = value; }

        /// <summary>
        /// Lets a derived class read the flag after catching the cancellation that
        /// ProceedItemActionsExecutionAsync rethrows.
        /// </summary>
        protected bool CancelledItemActionStarted
        {
            get
            {
                return _cancelledItemActionCStarted;
            }
        }

        protected async Task<bool> ProceedItemActionsExecutionAsync(List<BaseActionData> actionsToExecute,
                                                                ListItem item,
                                                                EvaluatePlaceholderModel evaluatePlaceholderModel,
                                                                IEvaluationFieldValuesProvider fieldValuesProvider,
                                                                IActionHistoryLogger historyLogger, CancellationToken cancellationToken = default)
        {
            // Reset first, so that a failure before the runner finishes leaves the result false.
            _cancelledItemActionCStarted = false;
            historyLogger.SetCurrentItem(item);

            // The model is shared by all items of a batch, so each call overwrites Item and
            // FieldValuesProvider with this item's values.
            evaluatePlaceholderModel.Item = item;
            evaluatePlaceholderModel.FieldValuesProvider = fieldValuesProvider;

            ExpressionsData expressionsData = new ExpressionsData()
            {
                PlaceHoldersProvider = evaluatePlaceholderModel.PlaceHoldersProvider,
                Expressions = new List<String>()
            };

            // New variable and output storage for every item, so values written by actions on one
            // item are not seen while processing the next.
            ActionsExecutionContextData contextData = new ActionsExecutionContextData()
            {                
                Variables = new zenririx.SPApps.Common.ServerActions.Variables.VariableStorage(),
                ActionsOutput = new ActionsOutput.ActionsOutputStorage()
            };


            ActionsDataExpressionValuesManager dataExpressionValuesManager = new ActionsDataExpressionValuesManager(expressionsData,
                                                                                                                     evaluatePlaceholderModel,
                                                                                                                     contextData);

            ExecuteActionsRunnerData executeActionsRunnerData = new ExecuteActionsRunnerData()
            {
                ExecutionContext = _executionContext,
                HistoryLogger = historyLogger,
                ListItemVersionHandler = _listItemVersionHandler,
                EvaluatePlaceholderModel = evaluatePlaceholderModel,
                ExpressionsValuesManager = dataExpressionValuesManager,
                ContextData = contextData,
                ConnectorDataProvider = _connectorDataProvider,
                CancellationToken = cancellationToken
            };

            ExecuteActionsRunner actionsRunner = new ExecuteActionsRunner(executeActionsRunnerData);
            try
            {
                // Data source values are built before any action runs, so the first action can
                // already evaluate expressions against this item; a failure here counts the item
                // as failed.
                await dataExpressionValuesManager.BuildDataSourceValuesForListItemAsync(_executionContext.ClientContext);
                await actionsRunner.RunAsync(actionsToExecute);
                _cancelledItemActionCStarted = true;
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                _cancelledItemActionCStarted = actionsRunner.ActionExecutionStarted;
                historyLogger.SetCurrentItem(null);
                throw;
            }
            catch (Exception ex)
            {
                TelemetryLogger.TrackException(ex, new Dictionary<string, string>() {
                    { "WebUrl", evaluatePlaceholderModel.WebUrl },
                    { "ListId", evaluatePlaceholderModel.ListId.ToString() },
                    { "ItemId", evaluatePlaceholderModel.Item != null ? evaluatePlaceholderModel.Item.Id.ToString() : string.Empty }
                });
            }
            historyLogger.SetCurrentItem(null);
            return _cancelledItemActionCStarted;
        }



        /// <summary>
        /// Returns false only when some item failed and none succeeded. For example, 0 ok and 3
        /// failed gives false, 1 ok and 5 failed gives true, and no items at all gives true.
        /// </summary>
        public async Task<bool> ExecuteActionsAsync(BaseBatchValueLoaderAsync batchListItemsLoader, IEnumerator<View> enumerator,
                                                     List<Field> listFields)
        {
            try
            {
                int okCount = 0;
                int failedCount = 0;

                // Despite its name, this holds the loader's list id, which becomes the ListId of
                // each batch's placeholder model.
                Guid filterFieldId = batchListItemsLoader.Parameters.ListId;
                // Each call adds another handler to ProcessItems. The counters it updates are
                // captured locals, and they are read by the return statement after all views have
                // been loaded.
                batchListItemsLoader.ProcessItems += async (ListItemCollection items) =>
                {
                    // One model is built per loaded batch and reused for every item in it.
                    EvaluatePlaceholderModel evaluatePlaceholderModel = new EvaluatePlaceholderModel()
                    {
                        ListId = filterFieldId,
                        Fields = listFields,
                        TenantId = _executionContext.TenantId,
                        WebUrl = _executionContext.WebUrl,
                        SolutionId = _executionContext.SolutionId,
                        PlaceHoldersProvider = _placeHoldersProvider,
                        ColumnDataRetriversProvider = _columnDataRetriversProvider,
                    };


                    int count = items.Count;
                    if (count > 0)
                    {
                        var itemsEnumerator = items.GetEnumerator();
                        while (itemsEnumerator.MoveNext())
                        {
                            // Any exception from the per-item call other than a cancellation is
                            // swallowed here. That item then counts neither as ok nor as failed,
                            // and OnItemProcessed is not raised for it.
                            try
                            {
                                ListItem item = itemsEnumerator.Current;
                                if (await ProceedItemExecutionAsync(item, evaluatePlaceholderModel))
                                    okCount++;
                                else
                                    failedCount++;
                                batchListItemsLoader.OnItemProcessed?.Invoke(item);
                            }
                            catch (OperationCanceledException)
                            {
                                throw;
                            }
                            catch (Exception)
                            {
                                // continue processing other items 
                            }

                        }
                    }

                    if (!batchListItemsLoader.Parameters.UseBatchLoading) {
                        batchListItemsLoader.Parameters.Position = null;
                    }
                };

                // Each view's CAML replaces the loader's query XML before loading, so the views
                // run one after another through the same loader and handler.
                while (enumerator.MoveNext())
                {

                    View view = enumerator.Current;
                    batchListItemsLoader.Parameters.Xml = view.GetCAML();
                    await batchListItemsLoader.GetAndProcessValuesAsync();
                }
                return !(0 < failedCount && okCount == 0);
            }
            catch (Exception exc)
            {
                throw new Exception($"Failed while executing actions for list items. {exc.Message}", exc);
            }
        }



        /// <summary>
        /// Per-item step that a derived class implements. Its true or false decides whether the
        /// item counts as ok or as failed.
        /// </summary>
        protected abstract Task<bool> ProceedItemExecutionAsync(ListItem item, EvaluatePlaceholderModel evaluatePlaceholderModel);



    }
}
