/*
 * Scheduled task, always enabled, that deletes old history logs through the unit of work and
 * reports the outcome as telemetry. The age threshold and the limit come from app settings; a
 * threshold of zero or less skips deletion and only logs the setting's value.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.DataAccess;

sealed class HistoryLogCleanupTask : ScheduledTaskBase
{
    public override bool IsEnabled()
    {
        return true;
    }

    public override void Run(UnitOfWork uow)
    {
        TelemetryLogger.TrackEvent("Starting CleanUpExpressionAttachment");
        // int.Parse throws if the setting is missing or not a number, which ends the run with an
        // exception after the start event.
        int cleanUpOlderThanDays= int.Parse(ConfigurationManager.AppSettings["CleanUpExpressionAttachmentOlderThanDays"]);
        if (0 < cleanUpOlderThanDays)
        {
            Stopwatch timeHandling = new Stopwatch();
            timeHandling.Start();
            // The cutoff is the current UTC time minus the day count; for example, 30 gives the
            // moment 30 days ago.
            var date = DateTime.UtcNow.AddDays(cleanUpOlderThanDays * (-1));
            var cleanUpLimit = int.Parse(ConfigurationManager.AppSettings["CleanUpExpressionAttachmentLimitAt"]);
            int nbOfDeletedLogs = 0;
            try
            {
                nbOfDeletedLogs = uow.SAHistoryLogsRepository.RemoveOlderThanAndLeaveRecent(date, cleanUpLimit);
            }
            catch (Exception ex)
            {
                // A repository failure is logged and swallowed, so the count stays 0 and the
                // timing event below is still sent.
                TelemetryLogger.TrackException(ex, new Dictionary<string, string>()
            {
                { "CustomErrorMessage", StringTable.fz(-405388008)}
            });
            }
            timeHandling.Stop();
            TelemetryLogger.TrackEvent(StringTable.fz(-405388544), 
                new Dictionary<string, string>()
                {
                    {"DeletedAttachmentNumber",nbOfDeletedLogs.ToString() },
                    {"TotalTimeExecution",timeHandling.Elapsed.TotalSeconds.ToString() }
                });
            return;
        }
        else
            TelemetryLogger.TrackEvent(StringTable.fz(-405388544),
                new Dictionary<string, string>
                {
                    { "CustomErrorMessage", StringTable.fz(-405385989)},
                    { "CleanUpExpressionAttachmentOlderThanDays", cleanUpOlderThanDays.ToString() }
                });
    }
}
