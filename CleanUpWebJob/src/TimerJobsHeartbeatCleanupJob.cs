/*
 * Deletes old timer job heartbeat records using a threshold from app settings and reports how many
 * were removed. It is the only CleanupJobBase subclass shown that returns true from IsEnabled.
 */
using System.Configuration;
using System.Globalization;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.DataAccess;

internal sealed class TimerJobsHeartbeatCleanupJob : CleanupJobBase
{
    public override bool IsEnabled()
    {
        return true;
    }

    public override void Run(UnitOfWork unitOfWork)
    {
        TelemetryLogger.TrackEvent(StringTable.Get(-405388697), new TelemetryInfo());
        // int.Parse throws ArgumentNullException when the setting is missing and FormatException
        // when it is not an integer, so bad configuration aborts the run before anything is
        // deleted.
        int threshold = int.Parse(ConfigurationManager.AppSettings[StringTable.Get(-405388799)]);
        int removedCount = unitOfWork.TimerJobsHeartbeatRepository.CleanUpOldInstanses(threshold);
        TelemetryInfo info = new TelemetryInfo
        {
            Properties =
            {
                [StringTable.Get(-405388766)] = removedCount.ToString(),
                [StringTable.Get(-405388350)] = threshold.ToString(CultureInfo.InvariantCulture)
            }
        };
        TelemetryLogger.TrackEvent(StringTable.Get(-405388388), info);
    }
}
