using System;

namespace zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight
{
    public interface ILogger
    {
        void LogEvent(string eventName);

        void LogEvent(string eventName, TelemetryInfo info);

        void LogExeption(Exception exeption);

        void LogExeption(Exception exeption, TelemetryInfo info);

        /// <summary>
        /// Gives the TelemetryInfo that callers pass to the overloads taking info.
        /// </summary>
        TelemetryInfo GetLogInfo();

        /// <summary>
        /// Records the current value of a named counter (e.g. items downloaded so far).
        /// </summary>
        void LogCounter(double value, string counterName);
    }
}
