/*
 * Evaluates a set of expressions, built from code strings, against per-item data sources. Each
 * code string is wrapped in an ExpressionModel and an Expression, and all expressions share one
 * placeholder provider. PreparePlaceholdersData lets every expression queue its data for every
 * data source through the client context. EvaluateForListItem then picks one item's data source
 * and returns one result per expression, in expression order.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zenririx.SPApps.Common.ServerExpressions
{
    public class ExpressionValuesManager
    {
        protected List<Expression> expressions;
        protected PlaceHoldersContextsProvider placeHoldersProvider;
        protected List<ExpressionDataSource> dataSource;
        private readonly Guid tenantId;
        private readonly Guid solutionId;
        private readonly string webUrl;
        private readonly Guid listId;

        public ExpressionValuesManager(ExpressionsData expressionsData, Guid tenantId, string webUrl, Guid listId, Guid solutionId)
        {
            placeHoldersProvider = expressionsData.PlaceHoldersProvider;
            var expressionCodes = expressionsData.Expressions.Select((s) => s).ToList();
            expressions = expressionCodes.Select((s) => new Expression(new ExpressionModel(s), placeHoldersProvider)).ToList();
            dataSource = new List<ExpressionDataSource>();
            this.tenantId = tenantId;
            this.solutionId = solutionId;
            this.webUrl = webUrl;
            this.listId = listId;
        }

        protected Guid TenantId => tenantId;
        protected Guid SolutionId => solutionId;
        protected string WebUrl => webUrl;
        protected Guid ListId => listId;

        public List<ExpressionEvaluationResult> EvaluateForListItem(int listItemId)
        {
            // When no data source has this item id, currentDataSource is null and every expression
            // is still evaluated with it.
            var currentDataSource = dataSource.FirstOrDefault((s) => s.ListItemId == listItemId);
            var results = new List<ExpressionEvaluationResult>();
            expressions.ForEach((e) =>
            {
                var res = e.EvaluateExpression(currentDataSource);
                results.Add(res);
            });
            return results;
        }

        /// <summary>
        /// Any failure in one data source queues a query execution and a full re-run over every
        /// data source; the re-run repeats only while fewer data sources fail than in the
        /// previous pass.
        /// </summary>
        public void PreparePlaceholdersData(Microsoft.SharePoint.Client.ClientContext context)
        {
            // int.MaxValue as the previous count lets the first pass re-run after any number of
            // failures.
            PreparePlaceholdersData(context, int.MaxValue);
        }

        private void PreparePlaceholdersData(Microsoft.SharePoint.Client.ClientContext context, int previousErrorCount)
        {
            var errorCount = 0;
            dataSource.ForEach((dataSource) => {
                try
                {
                    // One throwing expression skips the remaining expressions for that data source
                    // in this pass, and the data source counts once as a failure.
                    expressions.ForEach((e) => e.PrepareDataForEvaluation(context, dataSource));
                }
                catch(Exception ex)
                {
                    LogItemException(null, null, ex);
                    errorCount++;
                }
            });
            if(errorCount > 0 && errorCount < previousErrorCount)
            {
                // Sends the requests queued so far, passing 10 as the retry count. Example: 3
                // failures, then 1, then 1 again gives two re-runs, and the third pass stops
                // because 1 is not below 1.
                context.ExecuteQueryRetry(10);
                PreparePlaceholdersData(context, errorCount);
            }
        }

        protected virtual TelemetryInfo LogItemException(ILogger logger, ListItem item, Exception ex)
        {
            // Returns null when no logger is given; otherwise the logger's info gets the item id,
            // or null, under Log_TreeItemId before the exception is logged.
            TelemetryInfo info = null;
            if (logger != null)
            {
                info = logger.GetLogInfo();
                info.Properties["Log_TreeItemId"] = item != null ? item.Id.ToString() : null;
                logger.LogExeption(ex, info);
            }
            return info;
        }
    }
}
