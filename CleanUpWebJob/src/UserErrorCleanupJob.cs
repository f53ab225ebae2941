/*
 * Trims stored user errors by age and by row count, then logs one telemetry event that carries the
 * results of the age pass.
 */
using System;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.DataAccess;

internal sealed class UserErrorCleanupJob : CleanupJobBase
{
    protected TelemetryInfo Telemetry { get; set; }

    public override void Run(UnitOfWork unitOfWork)
    {
        TelemetryLogger.TrackEvent(StringTable.Get(-405385832), new TelemetryInfo());
        // Reset on each run so that Properties.Add never meets keys left from a previous run,
        // which would throw.
        Telemetry = new TelemetryInfo();
        RemoveOlderThan(1, unitOfWork);
        DeleteMoreThan(1000, unitOfWork);
        TelemetryLogger.TrackEvent(StringTable.Get(-405385799), Telemetry);
    }

    private void RemoveOlderThan(int months, UnitOfWork unitOfWork)
    {
        // AddMonths clamps to the month's end, so a run on 31 March uses the last day of February
        // at the same time. The threshold is expressed in ticks.
        long thresholdTicks = DateTime.UtcNow.AddMonths(-months).Ticks;
        int removedCount = unitOfWork.UserErrorRepository.RemoveOlderThen(thresholdTicks);
        unitOfWork.Save();
        Telemetry.Properties.Add(StringTable.Get(-405385895), removedCount.ToString());
        Telemetry.Properties.Add(StringTable.Get(-405385860), thresholdTicks.ToString());
    }

    private void DeleteMoreThan(int maxRows, UnitOfWork unitOfWork)
    {
        unitOfWork.UserErrorRepository.DeleteMoreThen(maxRows);
    }
}
