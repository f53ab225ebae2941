using System;
using System.Globalization;

namespace zenririx.SPNotifications.CleanUpWebJob.Providers
{
    public partial class NightTimeRangeProvider
    {
        /// <summary>
        /// One "start-end" range of the NightTimeRange setting (TimeSpan texts, e.g.
        /// "21:00:00.0000000-1.0:00:00.0000000"). The other half of the class, written from its callers.
        /// </summary>
        internal sealed partial class TimeRange
        {
            public TimeRange(string range)
            {
                var separator = range.IndexOf('-');
                _start = TimeSpan.Parse(range.Substring(0, separator).Trim(), CultureInfo.InvariantCulture);
                _end = TimeSpan.Parse(range.Substring(separator + 1).Trim(), CultureInfo.InvariantCulture);
            }

            public TimeSpan Start
            {
                get { return _start; }
            }

            public TimeSpan End
            {
                get { return _end; }
            }
        }
    }
}
