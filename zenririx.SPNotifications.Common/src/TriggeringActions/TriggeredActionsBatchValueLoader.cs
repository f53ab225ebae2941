/*
 * Pages through a SharePoint list with a CAML query and, for each page, loads each mapped item's
 * version history within the range recorded in Parameters.VersionsMap before handing the page on
 * for processing. Parameters.Position carries the paging cursor between iterations, and
 * VersionsMap, keyed by item Id, decides which items get versions loaded and how field value
 * providers are built for them. BuildItemFieldValuesProvider reads item.Versions, so it only sees
 * versions for an item after LoadtemsVersionsAsync has loaded that item's page. Each page emits
 * one telemetry event with timing and item counts.
 */
using Microsoft.SharePoint.Client;
using zenririx.CSOM.DataProviders;
using zenririx.Common.ServiceData.TriggeringActions.TriggeredActions;
using zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace zenririx.SPNotifications.Common.TriggeringActions
{
    public partial class VersionChangesMap : Dictionary<int, ItemVersionChanges> { }
    public class TriggeredActionsBatchValueLoader : BaseBatchValueLoaderAsync
    {
        public TriggeredActionsBatchValueLoader(ClientContext context, TriggeredActionsBatchListItemsParameters parameters, zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight.ILogger logger) : base(context, parameters, logger) { }
        public new TriggeredActionsBatchListItemsParameters Parameters { get => (TriggeredActionsBatchListItemsParameters)base.Parameters; }
        /// <summary>
        /// Runs at least one page and continues until the server returns no further position. The
        /// counter is cumulative, so BatchItemsCount reports a running total: pages of 100 and 40
        /// items log 100 and then 140.
        /// </summary>
        public async override Task GetAndProcessValuesAsync()
        {
            int counter = 0;
            do
            {
                var stopWatch = new Stopwatch();
                var telemetryInfo = logger.GetLogInfo();
                telemetryInfo.Properties["BatchStartDate"] = DateTime.Now.ToString(CultureInfo.InvariantCulture);
                stopWatch.Start();
                ListItemCollection items = null;
                try
                {
                    items = this.provider.GetListItems(Parameters.ListId, Parameters.Xml, Parameters.Position);
                }
                catch (Exception ex)
                {
                    // A failed page fetch is logged and rethrown, so no later pages are requested.
                    var telemetryInfo2 = this.HandleProcessError();
                    TelemetryLogger.TrackException(ex, telemetryInfo2);
                    throw;
                }
                // The position is stored before the items are processed, and a null position from
                // the last page ends the loop.
                Parameters.Position = items.ListItemCollectionPosition;
                await LoadtemsVersionsAsync(items);
                await this.ProcessItems(items);
                counter += items.Count;
                stopWatch.Stop();
                telemetryInfo.Metrics["BatchItemsCount"] = (double)counter;
                telemetryInfo.Metrics["BatchExecuteTime"] = stopWatch.Elapsed.TotalSeconds;
                logger.LogEvent("BatchItemsProcessing", telemetryInfo);
            } while (this.Parameters.Position != null);
        }

        /// <summary>
        /// Queues one filtered Versions load per item found in the version map, then sends them all
        /// in a single round trip. Items that are not in the map get no versions loaded. Both
        /// bounds are inclusive, and with no FromVersion every version up to ToVersion is loaded.
        /// </summary>
        protected async Task LoadtemsVersionsAsync(ListItemCollection items)
        {
            foreach (var item in items)
            {
                var currentTriggerItemInfo = this.GetTriggerInfo(item);
                if (currentTriggerItemInfo != null)
                {
                    if (currentTriggerItemInfo.FromVersion != null)
                    {
                        var fromVersion = currentTriggerItemInfo.FromVersion.Value;
                        var toVersion = currentTriggerItemInfo.ToVersion;
                        base.context.Load(item, listItem => listItem.Versions.Where(version => version.VersionId >= fromVersion && version.VersionId <= toVersion));
                    }
                    else
                    {
                        var toVersion = currentTriggerItemInfo.ToVersion;
                        base.context.Load(item, listItem => listItem.Versions.Where(version => version.VersionId <= toVersion));
                    }
                }
            }
            await base.context.ExecuteQueryRetryAsync();
        }

        /// <summary>
        /// Builds one provider per comparison to evaluate for this item against an action's
        /// trigger. A trigger bit must be set both in the item's recorded change and in the
        /// action's trigger type. Items that are not in the map yield an empty list.
        /// </summary>
        public List<IEvaluationFieldValuesProvider> BuildItemFieldValuesProvider(ListItem item, TriggerType currentTATrigger, TimeZoneProvider timeZoneProvider)
        {
            var fieldValueProviders = new List<IEvaluationFieldValuesProvider>();
            var currentTriggerItemInfo = this.GetTriggerInfo(item);
            if (currentTriggerItemInfo != null)
            {
                var latestVerion = item.Versions.First();
                var currentVersion = item.Versions.Last();
                if (((int)currentTriggerItemInfo.Trigger & (int)TriggerType.Edited) == (int)TriggerType.Edited
                    && (currentTATrigger & TriggerType.Edited) == TriggerType.Edited)
                {
                    // Walks adjacent pairs in collection order. Loaded versions [A, B, C] give (A,
                    // B) and then (B, C), and because each pair is inserted at index 0, the list
                    // ends up as (B, C), (A, B).
                    var enumerator = item.Versions.GetEnumerator();
                    enumerator.MoveNext();
                    bool fiilledFromVersionAtLeast1Version = false;
                    ListItemVersion previousVersion;
                    while ((previousVersion = enumerator.Current) != null && enumerator.MoveNext())
                    {
                        fiilledFromVersionAtLeast1Version = true;
                        var currentVerion = enumerator.Current;
                        fieldValueProviders.Insert(0, new ListItemVersionValuesProvider(item, previousVersion, currentVerion, timeZoneProvider));
                    }

                    // When no pair was formed, for example because only one version was loaded,
                    // but the moderation status changed, a single provider compares the version
                    // with itself and supplies the previous moderation status as an extra field.
                    if (fiilledFromVersionAtLeast1Version == false && currentTriggerItemInfo.ModerationStatusChanged)
                    {
                        var extendedFields = new Dictionary<string, object>
                        {
                            {TriggerringActionsFieldConstants.FIELD_ModerationStatus, (int)currentTriggerItemInfo.PreviousModerationStatus }
                        };
                        fieldValueProviders.Insert(0, new ListItemVersionValuesProvider(item, previousVersion, previousVersion, timeZoneProvider, extendedFields));
                    }
                }

                // For either file-saved trigger, one provider is built from the last loaded
                // version with no second version. It is placed at the front, ahead of any edit
                // providers.
                if ((((int)currentTriggerItemInfo.Trigger & (int)TriggerType.FileSavedNewFile) == (int)TriggerType.FileSavedNewFile
                    && (currentTATrigger & TriggerType.FileSavedNewFile) == TriggerType.FileSavedNewFile)
                    || (((int)currentTriggerItemInfo.Trigger & (int)TriggerType.FileSaved) == (int)TriggerType.FileSaved
                    && (currentTATrigger & TriggerType.FileSaved) == TriggerType.FileSaved))
                {
                    fieldValueProviders.Insert(0, new ListItemVersionValuesProvider(item, currentVersion, null, timeZoneProvider));
                }
            }
            return fieldValueProviders;
        }

        /// <summary>
        /// Returns null when the item's Id has no entry in the version map, and callers use this to
        /// skip the item.
        /// </summary>
        private ItemVersionChanges GetTriggerInfo(ListItem s)
        {
            ItemVersionChanges result = null;
            if (this.Parameters.VersionsMap.TryGetValue(s.Id, out var triggerItemInfo))
            { result = triggerItemInfo; }
            return result;
        }
    }
}
