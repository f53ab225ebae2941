/*
 * Purges soft-deleted HTTP trigger actions older than a configurable window and records the
 * outcome as telemetry; IsEnabled keeps the base default of false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions.HttpTrigger;

internal sealed class HttpTriggerCleanupJob : CleanupJobBase
{
    public override void Run(UnitOfWork unitOfWork)
    {
        TelemetryLogger.TrackEvent(StringTable.Get(-405387605), new TelemetryInfo());
        // This list is read before the purge and used only for its count, so the reported number
        // reflects the state before cleanup.
        List<HttpTriggerAction> deletedActions = unitOfWork.HttpTriggerActionsRepository.GetSoftDeletedActions();
        int intervalMinutes = AppConfig.PriorityTimeIntervalInMinutes;
        // For example, with a 30-minute interval at 12:00 UTC the threshold is 11:30 UTC. The
        // threshold and the interval are both reported alongside the count.
        DateTime threshold = DateTime.UtcNow.AddMinutes(-intervalMinutes);
        unitOfWork.HttpTriggerActionsRepository.CleanupIsDeletedActions(threshold);
        TelemetryInfo info = new TelemetryInfo
        {
            Properties =
            {
                [StringTable.Get(-405387708)] = deletedActions.Count.ToString(),
                [StringTable.Get(-405387677)] = threshold.ToString(CultureInfo.InvariantCulture),
                [StringTable.Get(-405388145)] = intervalMinutes.ToString()
            }
        };
        TelemetryLogger.TrackEvent(StringTable.Get(-405387714), info);
    }
}
