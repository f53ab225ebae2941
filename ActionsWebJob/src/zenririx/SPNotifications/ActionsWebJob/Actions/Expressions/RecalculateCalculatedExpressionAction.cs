/*
 * Recalculates a calculated expression for list items that changed since each of its change-log
 * column references last ran. GetConfiguration loads the expression, and returns null when there
 * is none or it has no references. Otherwise it builds a configuration with the change log of the
 * first reference and the earliest change token time among the references. ProcessData gathers the
 * changed values from the repository matching each column type, marks them for recalculation, and
 * builds a CAML query over their item ids. It loads the matching list items in batches and passes
 * each batch to ProcessListItemCollection. SetLastExecutedTimeFromChangeLog then moves the
 * references of that change log forward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zenririx.SPApps.Common.CamlQuery.Models;
using zenririx.SPApps.Common.CamlQuery.CAML.BaseQuery;
using zenririx.SPApps.Common.ServerUtilities.Extensions;
using zenririx.SPNotifications.ActionsWebJob.Actions.Calculating;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.CAML;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.ValueProviders;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.BatchValueLoaders;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.BatchValueLoaders.Parameters;
using zenririx.SPNotifications.ActionsWebJob.Actions.Expressions.Configuration;
using zenririx.SPNotifications.ActionsWebJob.Actions.Expressions.ValueProviders;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Factories;
using Action = zenririx.SPNotifications.DataAccess.Entities.Action;
using zenririx.SPApps.Common.CamlQuery.CAML.Blocks;
using zenririx.SPApps.Common.CamlQuery.Operations;
using zenririx.SPApps.Common.CamlQuery.CAML.FieldRefs;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.CAML.CamlExpressionConverters;
using zenririx.SPApps.Common.CamlQuery.CAML.ListCondition;
using zenririx.SPApps.Common.CamlQuery.CAML.ListQuery;
using Microsoft.SharePoint.Client;
using zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Expressions
{
    public partial class RecalculateCalculatedExpressionAction : RecalculateBaseAction
    {
        protected override void ProcessData(UnitOfWork unitOfWork, RecalculateActionConfiguration configuration, bool wasFailed)
        {
            DataAccess.Entities.ChangeLog changeLog = (configuration as RecalculateCEActionConfiguration).ChangeLog;
            ListValuesRepositoryFactory listValuesRepositoryFactory = new ListValuesRepositoryFactory(unitOfWork);
            CalculatedExpression expression = (configuration as RecalculateCEActionConfiguration).Expression;

            // After a failed run, only references that never ran (LastExecutedTime 0) are queried
            // again. For example, with reference A at 0 and B at 500, a normal run reads both and
            // a retry after failure reads only A. Each reference reads values changed since its
            // own LastExecutedTime.
            IEnumerable<BaseListValue> notProcessedItems = expression.ChangeLogColumnRefs
                .Where(reference => !wasFailed || reference.LastExecutedTime == 0).SelectMany(reference =>
                {
                    var listValuesRepository =
                        listValuesRepositoryFactory.GetRepository(reference.ChangeLogColumn.FieldType);
                    return listValuesRepository.GetUpdatedValues(reference.ChangeLogColumn.GetDbFieldName(), reference.GetChangeLogId(), reference.LastExecutedTime);
                }).ToArray();

            if (notProcessedItems.Count() == 0)
            {
                // No client context is opened when nothing changed.
                return;
            }

            using (ClientContext context = this.GetClientContext(expression))
            using (ClientContext appOnlyContext = this.GetAppPrincipalContext(expression))
            {
                // The same wasFailed filter as above keeps the view fields in step with the
                // columns whose changes were read. The target column is added so its current value
                // is loaded too.
                List<string> viewFields = expression.ChangeLogColumnRefs.Where(column => !wasFailed || column.LastExecutedTime == 0).Select(column => column.ChangeLogColumn.FieldName).ToList();
                viewFields.Add(expression.TargetColumnName);

                ChangeLogConfiguration camlChangeLogModelConfiguration = new ChangeLogConfiguration(new CamlConfigurationModel() { Caml = string.Empty });
                camlChangeLogModelConfiguration.SetViewFields(viewFields.ToArray());

                var taskInfo = configuration.Logger.GetLogInfo();

                // Each changed value is flagged NeedToRecalculate, and its item id is added to the
                // CAML configuration that the batches are built from.
                notProcessedItems.ToList().ForEach(item => item.NeedToRecalculate = true);
                notProcessedItems.ToList().ForEach(item => camlChangeLogModelConfiguration.AddValue(item.ItemId));

                var context1 = context;
                // The loader only fetches list items. With PopulateValues false, the values are
                // handled by ProcessListItemCollection through the ProcessItems event below.
                CalculationBatchListItemsParameters parameters = new CalculationBatchListItemsParameters(expression.TargetListId, null, null, configuration.ValueProviderConfiguration)
                {
                    PopulateValues = false
                };

                var listItemCollectionLoader = new ActionsBatchValueLoader(context1, parameters, configuration.Logger);

                // Each loaded batch is handed over with the app-only context, the expression, the
                // retry flag and the task log info taken before the loop.
                listItemCollectionLoader.ProcessItems += (collection, values) =>
                {
                    this.ProcessListItemCollection(collection, values, appOnlyContext, expression, wasFailed, taskInfo);
                };

                configuration.ValueProviderConfiguration.ChangeLogColumns = changeLog.Columns;

                // The batches run one after another. Each one replaces Parameters.Xml with its own
                // CAML before GetAndProcessValues, so only the current batch's ids are queried.
                var camlBatchEnumerator = camlChangeLogModelConfiguration.GetBatchEnumerator();
                while (camlBatchEnumerator.MoveNext())
                {
                    var valuesBatch = camlBatchEnumerator.Current;
                    listItemCollectionLoader.Parameters.Xml = valuesBatch.GetCAML();
                    listItemCollectionLoader.GetAndProcessValues();
                }
            }
        }

        protected override RecalculateActionConfiguration GetConfiguration(UnitOfWork unitOfWork, Action action)
        {
            RecalculateCEActionConfiguration configuration = null;

            CalculatedExpression expression = unitOfWork.CalculatedExpressionActionRepository.GetExpressionByActionId(action.Id);

            // An expression with no change-log column references gives a null configuration, just
            // like a missing expression.
            if (expression != null && expression.ChangeLogColumnRefs.Any())
            {
                // LastExecutedTime is the smallest token tick value across the references' change
                // logs. For example, with 100 and 250 it is 100, the earlier point. ChangeLog
                // comes only from the first reference.
                configuration = new RecalculateCEActionConfiguration(expression)
                {
                    Logger = new CalculatedExpressionAction(expression, action, this.GetActionName()),
                    Action = action,
                    LastExecutedTime = expression.ChangeLogColumnRefs.Min(reference => reference.ChangeLogColumn.ChangeLog.GetTokenTicks()),
                    ChangeLog = unitOfWork.ChangeLogRepository.GetByID(expression.ChangeLogColumnRefs.First().ChangeLogColumn.ChangeLogId)
                };
                configuration.ValueProviderConfiguration = new ValueProviderConfiguration
                {
                    TenantId = expression.TenantId,
                    WebUrl = expression.WebUrl,
                    ChangeLogColumns = configuration.ChangeLog.Columns,
                    ListUrl = expression.TargetListUrl
                };
            }

            return configuration;
        }

        protected ClientContext GetAppPrincipalContext(CalculatedExpression expressionEntity)
        {
            ClientContextProvider clientContextProvider = new ClientContextProvider(expressionEntity, false);
            return clientContextProvider.GetContext();
        }

        protected override void SetLastExecutedTimeFromChangeLog(RecalculateActionConfiguration configuration)
        {
            DataAccess.Entities.ChangeLog changeLog = (configuration as RecalculateCEActionConfiguration).ChangeLog;

            (configuration as RecalculateCEActionConfiguration).Expression.ChangeLogColumnRefs
                .Where(item => item.ChangeLogColumn.ChangeLogId == changeLog.Id).ToList()
                .ForEach(item => item.SetLastExecutedTimeFromChangeLog(changeLog));
        }
    }
}
