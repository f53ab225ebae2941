using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using zenririx.CSOM.Normalizers;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Models;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Expressions
{
    public partial class RecalculateCalculatedExpressionAction
    {
        /// <summary>
        /// Recalculates one loaded batch of target items as the init's CalculatedExpressionProcessor
        /// does: the expression is evaluated per item over the stored values of the items (read
        /// through the app-only context), each result is written to the target column with the
        /// item's current value as the original, one round trip sends the updates, then broken
        /// updates are reported as user errors (in a unit of work of their own).
        /// </summary>
        private void ProcessListItemCollection(ListItemCollection items, IEnumerable<BaseListValue> values, ClientContext appOnlyContext,
            CalculatedExpression expression, bool wasFailed, TelemetryInfo taskInfo)
        {
            var context = (ClientContext)items.Context;

            var valuesManager = new CalculatedExpressionFactory().BuildCalculatedExpression(expression);
            valuesManager.PrepareDataSources(items.Select(item => item.Id).ToArray());

            var itemsToUpdate = valuesManager.EvaluateConverters(items, appOnlyContext,
                expression.TargetColumnType, expression.TargetColumnName, expression.TargetColumnData, this.Logger);

            var converters = new FieldValueConverterBuilder(itemsToUpdate, expression.TargetColumnType, expression.TargetColumnName)
                .BuildFieldConverters(new RawValueConvertersFactory(ConverterTypes.DEFAULT, context), string.Empty);
            var originalConverters = new FieldValueConverterBuilder(this.GetOriginalItemsToPreparation(items, expression.TargetColumnName),
                    expression.TargetColumnType, expression.TargetColumnName)
                .BuildFieldConverters(new RawValueConvertersFactory(ConverterTypes.DEFAULT, context), expression.TargetColumnData);

            var formUpdates = new Dictionary<int, IList<ListItemFormUpdateValue>>();
            foreach (var item in itemsToUpdate.Keys)
            {
                formUpdates.Add(item.Id, this.UpdateListItem(item, new UpdateItemConfiguration
                {
                    FieldName = expression.TargetColumnName,
                    Converter = converters[item],
                    OriginalConverter = originalConverters[item]
                }));
            }

            context.ExecuteQueryRetry();

            taskInfo.Metrics["Recalculated Items"] = formUpdates.Count;
            this.Logger.LogEvent("Calculated expression items recalculated", taskInfo);

            using (var unitOfWork = new UnitOfWork())
            {
                this.LogUpdateListItem(formUpdates, unitOfWork);
            }
        }
    }
}
