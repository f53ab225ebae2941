/*
 * Runs a set of actions over SharePoint list items that are loaded in batches, one CAML view at a
 * time. ExecuteActionsAsync first attaches a handler to the loader's ProcessItems event. It then
 * walks the views, giving each view's CAML to the loader and awaiting GetAndProcessValuesAsync.
 * For each batch the handler builds one EvaluatePlaceholderModel and passes every item to the
 * subclass's ProceedItemExecutionAsync. ProceedItemActionsExecutionAsync is the shared per-item
 * step: it builds fresh variable and output storage, resolves expression values and runs the
 * actions through ExecuteActionsRunner. ExecutionContext must be set before execution, because its
 * values are read for every batch and every item.
 */
using Microsoft.SharePoint.Client;
using zenririx.CSOM.ColumnDataRetrievers;
using zenririx.PartnerPortal.Connectors.ConnectorData;
using zenririx.SPApps.Common.CamlQuery.CAML;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPApps.Common.ServerActions.Managers;
using zenririx.SPApps.Common.ServerActions.Models;
using zenririx.SPApps.Common.ServerActions.Variables;
using zenririx.SPApps.Common.ServerActions.ActionsOutput;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerExpressions.ActionsStorages;
using zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions

{
    /// <summary>
    /// Subclasses decide per item which actions to run by implementing ProceedItemExecutionAsync.
    /// ExecutionContext and ListItemVersionHandler are supplied through setters rather than the
    /// constructor, so a caller has to assign them before ExecuteActionsAsync runs.
    /// </summary>
    public abstract class ActionsExecutor
    {
        private ExecutionContext _executionContext;
        private IActionListItemsVersionHandler _listItemVersionHandler;

        private readonly PlaceHoldersContextsProvider _placeHoldersProvider;
        private readonly ColumnDataRetriversProvider _columnDataRetriversProvider;
        /// <summary>
        /// Filled through the ConnectorDataProvider setter in the constructor and can be replaced
        /// later; its current value is handed to each ExecuteActionsRunner.
        /// </summary>
        private IConnectorDataProvider _executionConnectorDataProvider;

        public ActionsExecutor(PlaceHoldersContextsProvider placeHoldersProvider,
                               ColumnDataRetriversProvider columnDataRetriversProvider,
                               IConnectorDataProvider connectorsDataProvider)
        {
            _placeHoldersProvider = placeHoldersProvider;
            _columnDataRetriversProvider = columnDataRetriversProvider;
            ConnectorDataProvider = connectorsDataProvider;
        }

        public ExecutionContext ExecutionContext
        {
            get { return _executionContext; }
            set { _executionContext = value; }
        }

        public IActionListItemsVersionHandler ListItemVersionHandler
        {
            get { return _listItemVersionHandler; }
            set { _listItemVersionHandler = value; }
        }

        public PlaceHoldersContextsProvider PlaceHoldersProvider
        {
            get { return _placeHoldersProvider; }
        }

        public ColumnDataRetriversProvider ColumnDataRetriversProvider
        {
            get { return _columnDataRetriversProvider; }
        }

        public IConnectorDataProvider ConnectorDataProvider
        {
            get { return _executionConnectorDataProvider; }
            set { _executionConnectorDataProvider = value; }
        }

        /// <summary>
        /// The enumerator is consumed forward only. Items from every view share the same two
        /// counters, so the result covers all views and not just the last one.
        /// </summary>
        public async Task<bool> ExecuteActionsAsync(BaseBatchValueLoaderAsync batchListItemsLoader, IEnumerator<zenririx.SPApps.Common.CamlQuery.CAML.View> enumerator, List<Field> listFields)
        {
            try
            {
                int processedItemsCount = 0;
                int skippedItemsCount = 0;

                try
                {
                    Guid listId = batchListItemsLoader.Parameters.ListId;

                    // Attached before the loop so each GetAndProcessValuesAsync call can hand its
                    // loaded items here. The counters are captured by this closure and keep
                    // growing across every batch and every view.
                    batchListItemsLoader.ProcessItems += async items =>
                    {
                        // One model serves all items of the batch;
                        // ProceedItemActionsExecutionAsync overwrites its Item and
                        // FieldValuesProvider for each item in turn. Reading _executionContext
                        // here throws a NullReferenceException if ExecutionContext was never
                        // assigned.
                        var evaluatePlaceholderModel = new EvaluatePlaceholderModel
                        {
                            ListId = listId,
                            Fields = listFields,

                            TenantId = _executionContext.TenantId,
                            WebUrl = _executionContext.WebUrl,
                            SolutionId = _executionContext.SolutionId,

                            PlaceHoldersProvider = PlaceHoldersProvider,
                            ColumnDataRetriversProvider = ColumnDataRetriversProvider
                        };

                        // An empty batch skips the loop but still reaches the Position reset
                        // below.
                        if (0 < items.Count)
                        {
                            foreach (var item in items)
                            {
                                bool isProcessed = await ProceedItemExecutionAsync(item, evaluatePlaceholderModel);

                                if (isProcessed)
                                    processedItemsCount++;
                                else
                                    skippedItemsCount++;

                                // Invoked for every item, whether it was processed or skipped. The
                                // null-conditional call makes the callback optional.
                                batchListItemsLoader.OnItemProcessed?.Invoke(item);
                            }
                        }


                        if (!batchListItemsLoader.Parameters.UseBatchLoading)
                        {
                            // Without batch loading, the stored Position is cleared after each
                            // batch, so no paging position carries over into the next view's
                            // query.
                            batchListItemsLoader.Parameters.Position = null;
                        }
                    };


                    while (enumerator.MoveNext())
                    {
                        // Load (batched) list items and execute actions for them
                        var currentQueryData = enumerator.Current;
                        // Each view's CAML replaces the previous one on the shared Parameters
                        // before the loader fetches items and raises ProcessItems.
                        batchListItemsLoader.Parameters.Xml = currentQueryData.GetCAML();
                        await batchListItemsLoader.GetAndProcessValuesAsync();
                    }
                }
                catch (Exception e)
                {
                    // Wraps any load or processing failure in a message naming the call, keeping
                    // the original as the inner exception.
                    throw new Exception("ActionsExecuter.ExecuteActionsAsyn batchListItemsLoader.GetAndProcessValuesAsync exception message: " + e.Message, e);
                }

                // Returns false only when at least one item was skipped and none was processed.
                // For example, 0 processed and 3 skipped gives false, 1 processed and 5 skipped
                // gives true, and no items at all gives true.
                return !(0 < skippedItemsCount && processedItemsCount == 0);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// The returned flag decides whether the item counts as processed (true) or skipped (false)
        /// in ExecuteActionsAsync.
        /// </summary>
        protected abstract Task<bool> ProceedItemExecutionAsync(ListItem item, EvaluatePlaceholderModel evaluatePlaceholderModel);


        /// <summary>
        /// Returns true only if the runner finishes without throwing. A runner exception is sent to
        /// telemetry with the web URL, list id and item id, and becomes a false result. Exceptions
        /// thrown during setup, such as while building data source values, propagate to the caller.
        /// </summary>
        protected async Task<bool> ProceedItemActionsExecutionAsync(List<BaseActionData> actionsToExecute, ListItem item, EvaluatePlaceholderModel evaluatePlaceholderModel, IEvaluationFieldValuesProvider fieldValuesProvider, IActionHistoryLogger historyLogger)
        {
            bool isProceeded = false;
            try
            {
                historyLogger.SetCurrentItem(item);
                // These assignments overwrite the batch-wide model, so it always describes the
                // item that is being executed now.
                evaluatePlaceholderModel.Item = item;
                evaluatePlaceholderModel.FieldValuesProvider = fieldValuesProvider;

                var expressionsData = new ExpressionsData { PlaceHoldersProvider = evaluatePlaceholderModel.PlaceHoldersProvider, Expressions = new List<string>() };
                // Variables and action outputs are new for each item, so values set while running
                // one item never reach the next.
                var contextData = new ActionsExecutionContextData()
                {
                    Variables = new VariableStorage(),
                    ActionsOutput = new ActionsOutputStorage()
                };
                var expressionValuesManager = new ActionsDataExpressionValuesManager(expressionsData, evaluatePlaceholderModel, contextData);
                // Awaited before the runner is built, so the runner receives a manager whose data
                // source values for this item are already resolved.
                await expressionValuesManager.BuildDataSourceValuesForListItemAsync(_executionContext.ClientContext);


                var runner = new ExecuteActionsRunner(
                    new ExecuteActionsRunnerData()
                    {
                        ExecutionContext = _executionContext,
                        HistoryLogger = historyLogger,
                        ListItemVersionHandler = ListItemVersionHandler,
                        EvaluatePlaceholderModel = evaluatePlaceholderModel,
                        ExpressionsValuesManager = expressionValuesManager,
                        ContextData = contextData,
                        ConnectorDataProvider = _executionConnectorDataProvider
                    }
                );
                try
                {
                    await runner.RunAsync(actionsToExecute, null);
                    isProceeded = true;
                }
                catch (Exception e)
                {
                    TelemetryLogger.TrackException(e, new Dictionary<string, string>() {
                        {"webUrl", evaluatePlaceholderModel.WebUrl},
                        {"listId",evaluatePlaceholderModel.ListId.ToString()},
                        {"itemId",(evaluatePlaceholderModel.Item!=null ? evaluatePlaceholderModel.Item.Id.ToString() : "no_item" )},
                    });
                }

                // Reached after both success and a logged runner failure, clearing the logger's
                // item before the next one. It is not reached when the setup steps above throw.
                historyLogger.SetCurrentItem(null);


                return isProceeded;
            }
            catch (Exception)
            {
                throw;
            }

        }


    }
}
