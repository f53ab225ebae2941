using System;

namespace zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight
{
    /// <summary>
    /// A logger about one entity (a configuration, an action, a loop call). Derived loggers add the
    /// entity's fields in GetLogInfo; those properties go with every event and exception this logger
    /// writes, beside the ones the caller passes (the caller's value wins for a key set by both).
    /// </summary>
    public abstract class BaseGenericLogger<T> : ILogger
    {
        protected BaseGenericLogger(T entity)
        {
            Entity = entity;
        }

        protected T Entity { get; }

        public virtual TelemetryInfo GetLogInfo()
        {
            return new TelemetryInfo();
        }

        public void LogEvent(string eventName)
        {
            LogEvent(eventName, null);
        }

        public void LogEvent(string eventName, TelemetryInfo info)
        {
            TelemetryLogger.TrackEvent(eventName, WithContext(info));
        }

        public void LogExeption(Exception exeption)
        {
            LogExeption(exeption, null);
        }

        public void LogExeption(Exception exeption, TelemetryInfo info)
        {
            TelemetryLogger.TrackException(exeption, WithContext(info));
        }

        public void LogCounter(double value, string counterName)
        {
            var info = new TelemetryInfo();
            info.Metrics[counterName] = value;
            LogEvent(counterName, info);
        }

        private TelemetryInfo WithContext(TelemetryInfo info)
        {
            var result = GetLogInfo() ?? new TelemetryInfo();
            if (info?.Properties != null)
            {
                if (result.Properties == null) result.Properties = new System.Collections.Generic.Dictionary<string, string>();
                foreach (var property in info.Properties) result.Properties[property.Key] = property.Value;
            }
            if (info?.Metrics != null)
            {
                if (result.Metrics == null) result.Metrics = new System.Collections.Generic.Dictionary<string, double>();
                foreach (var metric in info.Metrics) result.Metrics[metric.Key] = metric.Value;
            }
            return result;
        }
    }
}
