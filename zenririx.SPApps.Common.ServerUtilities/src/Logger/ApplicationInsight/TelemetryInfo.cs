/*
 * Carries named numeric metrics and named text properties in two dictionaries.
 */
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight
{
    public class TelemetryInfo
    {
        public TelemetryInfo()
        {
            // Both start empty, so callers can add entries without creating the dictionaries
            // first.
            Metrics = new Dictionary<string, double>();
            Properties = new Dictionary<string, string>();
        }

        public Dictionary<string, double> Metrics { get; set; }

        public Dictionary<string, string> Properties { get; set; }
    }
}
