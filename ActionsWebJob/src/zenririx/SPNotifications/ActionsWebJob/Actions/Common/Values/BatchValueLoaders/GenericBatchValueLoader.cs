/*
 * Reads a SharePoint list one page at a time and hands each page, with the typed values built from
 * it, to a caller-supplied callback. Each pass fetches items with the list id, query XML and
 * current position from Parameters. It then stores the returned position back into Parameters. The
 * loop ends once that position comes back null. Subclasses decide how values are built through
 * BuildValues. Each page is logged with the running item count and the time taken.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.BatchValueLoaders.Parameters;
using zenririx.SPNotifications.DataAccess.Entities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.BatchValueLoaders
{
    public abstract class GenericBatchValueLoader<TValue, TParameters> : BaseBatchValueLoader
        where TValue : IValue where TParameters : BatchListItemsParameters
    {
        /// <summary>
        /// Receives the count of items handled on earlier pages, not counting the current one, so a
        /// subclass can number its values across pages.
        /// </summary>
        protected abstract IEnumerable<TValue> BuildValues(TParameters configuration, ListItemCollection items,
            TelemetryInfo logInfo, int itemsProcessed);

        /// <summary>
        /// Optional; when it is null, pages are still fetched and counted but nothing consumes
        /// them.
        /// </summary>
        public Action<ListItemCollection, IEnumerable<TValue>> ProcessItems { get; set; }
        public TParameters Parameters { get; private set; }

        internal GenericBatchValueLoader(ClientContext context, TParameters parameters, ILogger logger)
            : base(context, parameters, logger)
        {
            Parameters = parameters;
        }

        public virtual void GetAndProcessValues()
        {
            int itemsProcessed = 0;

            // A do-while so the first page is always requested; a null starting position asks for
            // the first page of the query.
            do
            {
                var stopwatch = new Stopwatch();
                TelemetryInfo logInfo = logger.GetLogInfo();
                logInfo.Properties["Log Datetime"] = DateTime.Now.ToString(CultureInfo.InvariantCulture);
                stopwatch.Start();

                ListItemCollection items = null;

                try
                {
                    // On failure the exception is tracked and rethrown, so Parameters.Position
                    // still points at the last page that loaded.
                    items = provider.GetListItems(Parameters.ListId, Parameters.Xml, Parameters.Position);
                }
                catch (Exception exception)
                {
                    TelemetryInfo info = HandleProcessError();
                    TelemetryLogger.TrackException(exception, info);

                    throw;
                }

                // With PopulateValues off, the callback receives an empty list rather than null.
                IEnumerable<TValue> values =
                    Parameters.PopulateValues
                        ? BuildValues(Parameters, items, logInfo, itemsProcessed)
                        : new List<TValue>();

                // Updated before the callback runs, so code inside ProcessItems that reads
                // Parameters.Position sees the next page's position.
                Parameters.Position = items.ListItemCollectionPosition;

                ProcessItems?.Invoke(items, values);

                // Cumulative: pages of 100 and 40 items log 100 and then 140.
                itemsProcessed += items.Count;

                stopwatch.Stop();
                logInfo.Metrics["Number Of Processed Items"] = itemsProcessed;
                logInfo.Metrics["Retrieving and Processing Values"] = stopwatch.Elapsed.TotalSeconds;

                logger.LogEvent("Returning list items and processing values", logInfo);
            } while (Parameters.Position != null);
        }
    }
}
