/*
 * Runs the configured actions of one scheduled action against the items of its target SharePoint
 * list. The base runner calls CreateActionsExecutorAndRunAsync, which builds the action tree. It
 * turns the scheduled action's filter into a CAML query whose view fields are the columns the
 * actions use. It then creates a batch loader that starts from the stored processed-item position.
 * As each item is processed its id is written back to the data store, so a later run can continue
 * from there. The target list id is resolved once through the client context and cached in a field
 * that both filter evaluation and loader setup read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerExpressions.TokensDataRetriving;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPNotifications.Common.Connectors;
using zenririx.SPApps.Common.ServerActions;
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation;
using zenririx.PartnerPortal.Shared.ServerUtilities;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.ScheduledActions;
using zenririx.SPNotifications.Common.TriggeringActions;
using zenririx.SPApps.Common.CamlQuery.CAML;
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;
using System.Threading.Tasks;

namespace zenririx.SPNotifications.SAWebJob
{
    // The batch enumerator yields the CAML query library's View, not the SharePoint client's (both namespaces are imported).
    using View = zenririx.SPApps.Common.CamlQuery.CAML.View;

    #region Scheduled Actions
    internal sealed class ScheduledActionRunner : GenericActionExecutingConfigRunner<ScheduledActionExecutingConfigurations>
    {
        #region Private Variables

        private readonly ScheduledAction _scheduledAction;
        /// <summary>
        /// Guid.Empty means the id is not yet resolved. GetTriggeringActionListIdAsync fills it on
        /// the first call and returns the cached value after that.
        /// </summary>
        private Guid _triggeringActionListId = Guid.Empty;
        private readonly IActionHistoryLogger _actionHistoryLogger;

        #endregion //Private Variables
        internal ScheduledActionRunner(ScheduledAction scheduledAction, ActionExecutingConfigRunnerConfiguration configurations, IActionHistoryLogger actionHistoryLogger) : base(configurations)
        {
            _scheduledAction = scheduledAction;
            _actionHistoryLogger = actionHistoryLogger;
        }

        protected override ExpressionAcceleratorType AcceleratorsToUseIn => ExpressionAcceleratorType.ScheduledActions;

        private IActionHistoryLogger GetActionHistoryLogger()
        {
            return _actionHistoryLogger;
        }
        protected async override Task<Guid> GetTriggeringActionListIdAsync(ClientContext clientContext)
        {
            if (Guid.Empty.Equals(_triggeringActionListId))
            {
                //the list will not be the parent web of the web tokens, so we need to load it.
                var list = clientContext.Web.GetList(_scheduledAction.TargetListUrl);
                // Only the Id property is loaded, in one retrying round trip. Later calls reuse
                // the cached value and make no request.
                clientContext.Load(list, l => l.Id);
                await clientContext.ExecuteQueryRetryAsync();
                _triggeringActionListId = list.Id;
            }

            return _triggeringActionListId;
        }

        /// <summary>
        /// Returns false only when the executor reports failure. Exceptions from building the
        /// query, such as a failed filter evaluation, reach the caller.
        /// </summary>
        protected override async Task<bool> CreateActionsExecutorAndRunAsync(PlaceHoldersContextsProvider placeHoldersContextsProvider, ExecutionContext executionContext, System.Collections.Generic.List<Field> listFields)
        {
            bool isSuccessExecution = true;
            ConnectorDataProvider connectorDataProvider = new ConnectorDataProvider();
            // This tree drives execution. BuildCamlConfigurationAsync builds its own tree from the
            // same configurations to choose view fields.
            List<BaseActionData> actionDatas = BuildActionsTree();

            GenericActionsExecutor actionsExecutor = new GenericActionsExecutor(actionDatas, GetActionHistoryLogger(), placeHoldersContextsProvider, ColumnDataRetriversProvider, connectorDataProvider)
            {
                ExecutionContext = executionContext
            };

            TriggeringActionCamlConfiguration camlConfiguration = await BuildCamlConfigurationAsync(listFields);
            // The enumerator yields one View per batch of the query. The executor pulls views from
            // it while the loader supplies item values.
            IEnumerator<View> camlEnumerator = camlConfiguration.GetBatchEnumerator();
            BaseBatchValueLoaderAsync batchValueLoader = await CreateBatchValueLoaderAsync(executionContext.ClientContext, camlConfiguration.UseBatchLoading);

            if (!await actionsExecutor.ExecuteActionsAsync(batchValueLoader, camlEnumerator, listFields))
            {
                isSuccessExecution = false;
            }

            return isSuccessExecution;
        }
        List<BaseActionData> BuildActionsTree()
        {
            // Only each configuration's ActionInfo is passed, in the order of
            // ExecutingConfigurations.
            return ActionTypesProvider.BuildActionsTree((_scheduledAction.ExecutingConfigurations.Select(config => config.ActionInfo).ToList()));
        }
        private async Task<TriggeringActionCamlConfiguration> BuildCamlConfigurationAsync(List<Field> listfields)
        {
            // Filter expressions are evaluated before the configuration is built, so the query
            // holds resolved CAML.
            var xml = await this.ExecuteFilterExpressionsAsync(_scheduledAction.Filter);
            TriggeringActionCamlConfiguration camlConfiguration = new TriggeringActionCamlConfiguration(new zenririx.SPApps.Common.CamlQuery.Models.CamlConfigurationModel
            {
                Caml = xml,
                SupportFullCAML = true
            });
            var actionDatas = BuildActionsTree();
            var actionsFields = GetListFieldsUsedInAtions(actionDatas, listfields);
            // Limits the query's view fields to the list columns that the built actions reference.
            camlConfiguration.SetViewFields(actionsFields);

            return camlConfiguration;
        }
        private async Task<BaseBatchValueLoaderAsync> CreateBatchValueLoaderAsync(ClientContext clientContext, bool useBatchLoading)
        {
            ScheduledActionsBatchListItemsParameters batchParameters = new ScheduledActionsBatchListItemsParameters
            {
                Xml = null
            };
            batchParameters.ListId = await GetTriggeringActionListIdAsync(clientContext);
            batchParameters.UseBatchLoading = useBatchLoading;

            ScheduledActionsBatchValueLoader batchValueLoader = new ScheduledActionsBatchValueLoader(clientContext, batchParameters, this.Logger);
            // Starting from the stored ProcessedItemPosition lets a run continue after the last
            // item an earlier run recorded.
            batchValueLoader.Parameters.SetPosition(_scheduledAction.ProcessedItemPosition);

            // Each processed item triggers a save of its id as the new position.
            batchValueLoader.OnItemProcessed = new Action<ListItem>(OnListItemProcessed);

            return batchValueLoader;
        }

        private async Task<string> ExecuteFilterExpressionsAsync(string xml)
        {
            // A null or empty filter is returned as is, with no decoding and no list lookup.
            if (String.IsNullOrEmpty(xml))
            {
                return xml;
            }
            // The stored filter is decoded before the expression manager reads it.
            xml = XmlUtility.CAMLFilterDecode(xml);

            try
            {
                // This call also fills the cached list-id field, which CreateBatchValueLoaderAsync
                // later reuses.
                var _triggeringActionListId = await GetTriggeringActionListIdAsync(ExecuteClientContext);
                var expressionValuesManager = new Expressions.Managers.CAMLFilterExpressionValuesManager(xml, _scheduledAction.TenantId, _scheduledAction.WebUrl, _triggeringActionListId, _scheduledAction.SolutionId);
                var evaluationRes = expressionValuesManager.EvaluateCAMLFilter(ExecuteClientContext);
                // A filter without expressions keeps the decoded XML. An evaluated result must be
                // a string, or the run fails.
                if (evaluationRes.EvaluatedWithExpression)
                {
                    var expressionResult = evaluationRes.EvaluationResult;
                    if (expressionResult is String)
                    {
                        xml = (String)expressionResult;
                    }
                    else
                    {
                        throw new Exception("The " + nameof(ScheduledActionRunner) + " cannot execute filter expressions.");
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure, including the non-string case above, is rethrown as a plain
                // Exception with the inner message appended to its text. The original exception is
                // not attached.
                throw new Exception("The " + nameof(ScheduledActionRunner) + " cannot execute filter expressions." + ex.Message);
            }

            return xml;
        }

        void OnListItemProcessed(ListItem listItem)
        {
            this.UpdatProcessedItemPosition(listItem.Id);
        }
        void UpdatProcessedItemPosition(int? position)
        {
            // Each position is saved in its own unit of work right away. A run stopped midway
            // therefore keeps the position of the last item saved.
            using (var unitOfWork = new DataAccess.UnitOfWork())
            {
                unitOfWork.ScheduledActionsRepository.SetProcessedItemPosition(_scheduledAction.Id, position);
                unitOfWork.Save();
            }
        }
    }
    #endregion// Scheduled Actions


}
