/*
 * Pages through a list's items with a CAML query, hands each page to the ProcessItems callback and
 * logs telemetry for each page. Each round asks the provider for items from the current
 * Parameters.Position, stores the returned position back into Parameters, and repeats until that
 * position is null. Callers therefore receive every page, in order, through the callback rather
 * than through a return value.
 */
using Microsoft.SharePoint.Client;
using Newtonsoft.Json.Linq;
using zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPApps.Common.ServerUtilities.RetryPolicyUtils;
using System;
using System.Diagnostics;
using System.Linq.Expressions;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts.LoopContext.DataProviders
{
    public class LoopListItemsBatchValueLoader : BaseBatchValueLoaderSync
    {
        #region Properties
        /// <summary>
        /// Starts null and is passed to GetListItems as it stands unless SetRetrievals assigns it.
        /// </summary>
        private Expression<Func<ListItemCollection, object>>[] retrievals = null;
        #endregion

        public LoopListItemsBatchValueLoader(ClientContext context, BatchListItemsParameters parameters, ILogger logger) : base(context, parameters, logger)
        {
        }

        #region Overloaded methods
        private Expression<Func<ListItemCollection, object>>[] GetRetrievals()
        {
            return retrievals;
        }

        private void SetRetrievals(Expression<Func<ListItemCollection, object>>[] value)
        {
            retrievals = value;
        }

        public override void GetAndProcessValues()
        {
            int totalItemsLoaded = 0;
            ListItemCollection items;
            TelemetryInfo logInfo;
            do
            {
                var cronometer = new Stopwatch();//telemetry
                logInfo = logger.GetLogInfo();
                logInfo.Properties["LogDate"] = DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture);

                cronometer.Start();//telemetry

                items = null;

                try
                {
                    items = provider.GetListItems(Parameters.ListId, Parameters.Xml, Parameters.Position, GetRetrievals(), false);

                    foreach (var item in items)
                    {
                        // Copies the content type name into the item's field values under
                        // "ContentType", or an empty string when Name is not available on the
                        // loaded content type.
                        var typeAttribute = item.ContentType.IsPropertyAvailable("Name") ? item.ContentType.Name : string.Empty;
                        item.FieldValues["ContentType"] = typeAttribute;
                    }
                }
                catch (Exception ex)
                {
                    TelemetryInfo logTaskInfo = this.HandleProcessError();
                    zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight.TelemetryLogger.TrackException(ex, logTaskInfo);
                    // Rethrowing after logging ends the loop, so no partial page reaches
                    // ProcessItems.
                    throw;
                }

                Parameters.Position = items.ListItemCollectionPosition;

                this.ProcessItems?.Invoke(items);

                // The count is cumulative: pages of 100, 100 and 37 items log 100, 200 and 237.
                totalItemsLoaded += items.Count;

                cronometer.Stop();//telemetry

                logInfo.Metrics["Items"] = totalItemsLoaded;//telemetry
                logInfo.Metrics["Elapsed time"] = cronometer.Elapsed.TotalSeconds;//telemetry
                this.logger.LogEvent("LoopListItemsBatchValueLoader telemetry", logInfo);//telemetry

            } while (Parameters.Position != null);
        }
        #endregion
    }
}
