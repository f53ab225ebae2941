/*
 * Base class for cleanup jobs that log a start event, run two counting steps supplied by derived
 * classes, and log a finish event with both counts and the elapsed seconds. The event titles use
 * the runtime class name, so each derived job logs under its own name.
 */
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.DataAccess;
using System;
using System.Collections.Generic;
using System.Diagnostics;

internal abstract class TimedCountJob : CleanupJobBase
{
    protected TimedCountJob()
    {

    }

    public override bool IsEnabled()
    {
        return true;
    }

    public override void Run(UnitOfWork unitOfWork)
    {

        TelemetryLogger.TrackEvent(GetType().Name + " CleanUp Process Started...");
        var stopwatch = new Stopwatch();
        stopwatch.Start();
        int recordsToClear = 0;
        int taskWithUpdatedFlag = 0;
        // If CountPrimaryItems throws, CountSecondaryItems is never called and its count stays 0;
        // the failure is logged and the finish event is still sent.
        try
        {
            recordsToClear = CountPrimaryItems(unitOfWork);
            taskWithUpdatedFlag = CountSecondaryItems(unitOfWork);
        }
        catch (Exception ex)
        {
            TelemetryLogger.TrackException(ex, new Dictionary<string, string> { { "Method Name", "GetListOfRecordsToClear" } });
        }

        TelemetryLogger.TrackEvent(GetType().Name + " CleanUp Process Finished Eventually...", new Dictionary<string, string>()
        {
        { "Tasks To Clear" , recordsToClear.ToString()},
        {"Tasks With Updated Flag", taskWithUpdatedFlag.ToString()},
        {"Time Taken", stopwatch.Elapsed.TotalSeconds.ToString()}
        });

    }

    protected abstract int CountPrimaryItems(UnitOfWork unitOfWork);
    protected abstract int CountSecondaryItems(UnitOfWork unitOfWork);
}
