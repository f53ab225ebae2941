using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight
{
    /// <summary>
    /// Writes telemetry events and exceptions, with their properties and metrics, to the trace
    /// listeners of the process.
    /// </summary>
    public static class TelemetryLogger
    {
        public static void TrackEvent(string eventName)
        {
            TrackEvent(eventName, (IDictionary<string, string>)null);
        }

        public static void TrackEvent(string eventName, TelemetryInfo info)
        {
            Write("Event", eventName, info?.Properties, info?.Metrics);
        }

        public static void TrackEvent(string eventName, IDictionary<string, string> properties, IDictionary<string, double> metrics = null)
        {
            Write("Event", eventName, properties, metrics);
        }

        public static void TrackException(Exception exception)
        {
            TrackException(exception, (IDictionary<string, string>)null);
        }

        public static void TrackException(Exception exception, TelemetryInfo info)
        {
            Write("Exception", exception?.ToString(), info?.Properties, info?.Metrics);
        }

        public static void TrackException(Exception exception, IDictionary<string, string> properties, IDictionary<string, double> metrics = null)
        {
            Write("Exception", exception?.ToString(), properties, metrics);
        }

        private static void Write(string kind, string text, IDictionary<string, string> properties, IDictionary<string, double> metrics)
        {
            var parts = new List<string> { DateTime.UtcNow.ToString("o"), kind, text };
            if (properties != null)
            {
                parts.AddRange(properties.Select(p => p.Key + "=" + p.Value));
            }
            if (metrics != null)
            {
                parts.AddRange(metrics.Select(m => m.Key + "=" + m.Value));
            }
            Trace.WriteLine(string.Join(" | ", parts));
        }
    }
}
