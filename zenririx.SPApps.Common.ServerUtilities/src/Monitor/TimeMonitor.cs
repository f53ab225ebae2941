/*
 * Measures elapsed time between Start and Finish using UTC timestamps, so local time-zone or
 * daylight-saving shifts do not affect the result.
 */
using System;

namespace zenririx.SPApps.Common.ServerUtilities.Monitor;

public class TimeMonitor
{
    private DateTime _StartTime;
    private DateTime _FinishTime;
    private bool _IsRunning;

    public TimeMonitor()
    {
    }

    private DateTime GetStartTimeAccessor()
    {
        return _StartTime;
    }
    private void SetStartTimeAccessor(DateTime t)
    {
        _StartTime = t;
    }

    private DateTime GetFinishTimeAccessor()
    {
        return _FinishTime;
    }
    private void SetFinishTimeAccessor(DateTime t)
    {
        _FinishTime = t;
    }

    public bool IsRunning
    {
        get { return _IsRunning; }
    }

    private void SetIsRunningAccessor(bool val)
    {
        _IsRunning = val;
    }

    public void Start()
    {
        SetStartTimeAccessor(DateTime.UtcNow);
        // Start does not clear the previous finish time, so reading totals before the next Finish
        // uses the old value.
        SetIsRunningAccessor(true);
    }

    public void Finish()
    {
        SetFinishTimeAccessor(DateTime.UtcNow);
        SetIsRunningAccessor(false);
    }

    /// <summary>
    /// Meaningful only after Start and then Finish; fractions are truncated, so 2.9 seconds gives
    /// 2.
    /// </summary>
    public int GetTotalInSeconds()
    {
        return (int)(GetFinishTimeAccessor() - GetStartTimeAccessor()).TotalSeconds;
    }

    public DateTime GetStartTime()
    {
        return GetStartTimeAccessor();
    }

    public DateTime GetFinishTime()
    {
        return GetFinishTimeAccessor();
    }
}
