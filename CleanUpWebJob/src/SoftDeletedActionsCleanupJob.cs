/*
 * Purges soft-deleted actions older than a configurable window and records the outcome as
 * telemetry; IsEnabled keeps the base default of false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.DataAccess;

internal sealed class SoftDeletedActionsCleanupJob : CleanupJobBase
{
    public override void Run(UnitOfWork unitOfWork)
    {
        TelemetryLogger.TrackEvent(StringTable.Get(-405388069), new TelemetryInfo());
        // This list is read before the purge and used only for its count, so the reported number
        // reflects the state before cleanup.
        List<zenririx.SPNotifications.DataAccess.Entities.Action> deletedActions = unitOfWork.ActionsRepository.GetSoftDeletedActions();
        int intervalMinutes = AppConfig.PriorityTimeIntervalInMinutes;
        // For example, with a 60-minute interval at 09:00 UTC the threshold is 08:00 UTC. The
        // interval is logged under the same property key as the HTTP trigger job.
        DateTime threshold = DateTime.UtcNow.AddMinutes(-intervalMinutes);
        unitOfWork.ActionsRepository.CleanupIsDeletedActions(threshold);
        TelemetryInfo info = new TelemetryInfo
        {
            Properties =
            {
                [StringTable.Get(-405388033)] = deletedActions.Count.ToString(),
                [StringTable.Get(-405388055)] = threshold.ToString(CultureInfo.InvariantCulture),
                [StringTable.Get(-405388145)] = intervalMinutes.ToString()
            }
        };
        TelemetryLogger.TrackEvent(StringTable.Get(-405388117), info);
    }
}
