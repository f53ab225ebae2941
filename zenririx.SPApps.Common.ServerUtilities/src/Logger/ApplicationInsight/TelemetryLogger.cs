using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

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

        public static void TrackException(this Exception exception, TelemetryInfo info)
        {
            Write("Exception", exception?.ToString(), info?.Properties, info?.Metrics);
        }

        public static void TrackException(Exception exception, IDictionary<string, string> properties, IDictionary<string, double> metrics = null)
        {
            Write("Exception", exception?.ToString(), properties, metrics);
        }

        /// <summary>
        /// Property key under which a caller puts a one-line summary of a tracked exception.
        /// </summary>
        public const string EXC_SUMMARY_KEY = "ExceptionSummary";

        /// <summary>
        /// Tracks a failure that has no exception object, by its message.
        /// </summary>
        public static void TrackException(string message, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null)
        {
            Write("Exception", message, properties, metrics);
        }

        /// <summary>
        /// An event with the thread pool's available, minimum and maximum worker and I/O threads as
        /// metrics, so starved pools show up beside the work that ran on them.
        /// </summary>
        public static void LogThreadPoolInfo(string eventName, IDictionary<string, string> properties)
        {
            ThreadPool.GetAvailableThreads(out int availableWorkers, out int availableIo);
            ThreadPool.GetMinThreads(out int minWorkers, out int minIo);
            ThreadPool.GetMaxThreads(out int maxWorkers, out int maxIo);
            var metrics = new Dictionary<string, double>
            {
                { "AvailableWorkerThreads", availableWorkers },
                { "AvailableIOThreads", availableIo },
                { "MinWorkerThreads", minWorkers },
                { "MinIOThreads", minIo },
                { "MaxWorkerThreads", maxWorkers },
                { "MaxIOThreads", maxIo },
                { "BusyWorkerThreads", maxWorkers - availableWorkers }
            };
            Write("Event", eventName, properties, metrics);
        }

        /// <summary>
        /// A web job started (or is alive) on this instance; count is what the start released or
        /// postponed.
        /// </summary>
        public static void LogWebJobHeartbeat(string jobName, int count, string instanceId)
        {
            Write("Event", "WebJobHeartbeat", WebJobProperties(jobName, instanceId), new Dictionary<string, double> { { "Count", count } });
        }

        public static void LogWebJobHeartbeatFailed(Exception exception, string jobName, string instanceId)
        {
            TrackException(exception, WebJobProperties(jobName, instanceId, "WebJobHeartbeatFailed"));
        }

        public static void LogWebJobShutdown(string jobName, string instanceId)
        {
            Write("Event", "WebJobShutdown", WebJobProperties(jobName, instanceId), null);
        }

        public static void LogWebJobShutdownFailed(Exception exception, string jobName, string instanceId)
        {
            TrackException(exception, WebJobProperties(jobName, instanceId, "WebJobShutdownFailed"));
        }

        private static Dictionary<string, string> WebJobProperties(string jobName, string instanceId, string summary = null)
        {
            var properties = new Dictionary<string, string>
            {
                { "JobName", jobName },
                { "InstanceId", instanceId },
                { "MachineName", Environment.MachineName }
            };
            if (summary != null)
            {
                properties[EXC_SUMMARY_KEY] = summary;
            }
            return properties;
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
