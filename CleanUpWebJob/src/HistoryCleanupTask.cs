/*
 * On each run, removes old rows from the TAHistoryLogs table when the configured day count is
 * positive, then records in telemetry how many rows were removed and how long it took.
 */
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.DataAccess;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;

internal sealed class HistoryCleanupTask : ScheduledTaskBase
{
    public override bool IsEnabled()
    {
        return true;
    }

    public override void Run(UnitOfWork unitOfWork)
    {
        TelemetryLogger.TrackEvent("Database Tables CleanUp Process Started...");
        // int.Parse throws if DaysRemoveTAHistoryLogs is missing or not an integer, which ends the
        // run before any cleanup; the value read is a number of days.
        int numberOfHistoryLogsRecordsToKeep = int.Parse(ConfigurationManager.AppSettings["DaysRemoveTAHistoryLogs"]);

        if (numberOfHistoryLogsRecordsToKeep > 0)
        {
            Stopwatch executionTimeStopWatch = new Stopwatch();
            executionTimeStopWatch.Start();

            // With a setting of 30, the cutoff is 30 days before now in UTC. The second setting is
            // passed to the repository along with the cutoff, and the repository returns how many
            // rows it removed.
            DateTime minDateToKeep = DateTime.UtcNow.AddDays(-numberOfHistoryLogsRecordsToKeep);
            int numberOfRecordsToKeep = int.Parse(ConfigurationManager.AppSettings["NumberOfRecordsRemoveTAHistoryLogs"]);


            int removedRawsCount = 0;
            // If the repository fails, the error is logged and the count stays 0, so the event
            // below still reports a count and the elapsed time.
            try
            {
                removedRawsCount = unitOfWork.TAHistoryLogsRepository.RemoveOlderThanAndLeaveRecent(minDateToKeep, numberOfRecordsToKeep);
            }
            catch (Exception ex)
            {
                TelemetryLogger.TrackException(ex, new Dictionary<string, string> { { "Method Name", "RemoveOlderThanAndLeaveRecent" } });
            }

            executionTimeStopWatch.Stop();

            TelemetryLogger.TrackEvent("Removed Raws from TAHistoryLogs Table...", new Dictionary<string, string>()
                {
                { "Removed Raws Count" , removedRawsCount.ToString()},
            {"Time Taken", executionTimeStopWatch.Elapsed.TotalSeconds.ToString()}
                });
        }
        else
        {
            // A setting of zero or less skips cleanup, and the skip is logged under the same event
            // name with a property that marks it.
            TelemetryLogger.TrackEvent("Removed Raws from TAHistoryLogs Table...", new Dictionary<string, string>()
                {
                { "Method Name" , "SkippedDueToInvalidTargetedNumberOfDaysSetting"},
            {"DaysRemoveTAHistoryLogs", numberOfHistoryLogsRecordsToKeep.ToString()}
                });
        }
    }
}
