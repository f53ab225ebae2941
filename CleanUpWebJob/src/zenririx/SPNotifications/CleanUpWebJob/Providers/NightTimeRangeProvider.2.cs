/*
 * Decides whether the current local time falls in any night range taken from the NightTimeRanges
 * app setting, a comma-separated list.
 */
using System;
using System.Configuration;
using System.Linq;

namespace zenririx.SPNotifications.CleanUpWebJob.Providers
{
    public partial class NightTimeRangeProvider
    {
        private static NightRange[] GetNightTimeRanges()
        {
            var confElements = ConfigurationManager.AppSettings["NightTimeRanges"];

            if (String.IsNullOrEmpty(confElements))
            {
                // Defaults to midnight through six when the setting is missing or empty.
                confElements = "00:00-06:00";
            }

            // The NightRange constructor parses each entry; "22:00-23:59,00:00-06:00" gives two
            // ranges.
            return confElements.Split(',').Select(element => new NightRange(element)).ToArray();
        }

        public static Boolean IsNightTime()
        {
            var ranges = GetNightTimeRanges();
            var now = DateTime.Now.TimeOfDay;

            // The ranges are read from configuration again on every call.
            return ranges.Any(i => i.IsInTimeRange(now));
        }

        internal sealed partial class NightRange
        {
            private TimeSpan _startTime;
            private TimeSpan _endTime;
        }
    }
}
