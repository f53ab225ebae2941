/*
 * Reads a list in pages, passing each page to ProcessItems and logging the running count and the
 * time per page. Each request carries the saved position, and paging ends when the returned
 * position is null.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using zenririx.SPApps.Common.ServerActions;

namespace zenririx.SPNotifications.Common.TriggeringActions
{
	public class ScheduledActionsBatchValueLoader : BaseBatchValueLoaderAsync
	{
		public ScheduledActionsBatchValueLoader(ClientContext context, TriggeringActionsBatchListItemsParameters parameters, ILogger logger) : base(context, parameters, logger)
		{ }

		override public async Task GetAndProcessValuesAsync()
		{
			int loadedAmount = 0;
			do
			{
				var sw = new Stopwatch();
				var telemetryEntry = logger.GetLogInfo();
				telemetryEntry.Properties["ProcessingStart"] = DateTime.Now.ToString(CultureInfo.InvariantCulture);

				sw.Start();
				ListItemCollection items = null;
				try
				{
					items = provider.GetListItems((this.Parameters as TriggeringActionsBatchListItemsParameters).ListId, Parameters.Xml, Parameters.Position);
				}
				catch (Exception ex)
				{
					// A failed page load is reported and then rethrown, which ends the whole
					// paging loop.
					var info = this.HandleProcessError();
					TelemetryLogger.TrackException(ex, info);
					throw;
				}

				// Stored before processing so the next request resumes after this page; a null
				// value after the last page ends the loop.
				Parameters.Position = items.ListItemCollectionPosition;

				await (this.ProcessItems?.Invoke(items));

				// Running total, so pages of 100 and 40 items log LoadedAmount as 100 and then
				// 140.
				loadedAmount += items.Count;

				sw.Stop();
				telemetryEntry.Metrics["LoadedAmount"] = loadedAmount;
				telemetryEntry.Metrics["Duration"] = sw.Elapsed.TotalSeconds;
				logger.LogEvent("ProcessingOfItemsBatch", telemetryEntry);
			} while (Parameters.Position != null);
		}
	}

}
