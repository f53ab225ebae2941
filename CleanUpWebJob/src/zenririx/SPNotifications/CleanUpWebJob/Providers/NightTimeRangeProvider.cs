using System;
using System.Configuration;
using System.Linq;

namespace zenririx.SPNotifications.CleanUpWebJob.Providers
{
    public partial class NightTimeRangeProvider

    {
        /// <summary>
        /// to check if now is in the night time
        /// </summary>
        public static bool IsNightTime()
        {            
            
            // Uses the server's local clock, not UTC.
            var timeNow = DateTime.Now.TimeOfDay;

            return GetNightTimeRange().Any(range => range.Start <= timeNow && timeNow < range.End);
        }

        ///<summary>
        /// get night time range from the app settings
        /// if not setup a default night time range is used
        /// </summary>
        private static TimeRange[] GetNightTimeRange()
        {
            string timeRageStr = ConfigurationManager.AppSettings["NightTimeRange"];
            if (String.IsNullOrEmpty(timeRageStr))
            {
                // Comma-separated "start-end" TimeSpan pairs; "1.0:00:00" is one day, so the
                // second default range runs until midnight.
                timeRageStr = "5:00:00.0000000-17:00:00.0000000,21:00:00.0000000-1.0:00:00.0000000";
            }
            // split the string witn comma
            var timeRanges = timeRageStr.Split(',');
            // convert the day time strin to day time obj
            return timeRanges.Select( o => new TimeRange(o)).ToArray();
        }

        internal sealed partial class TimeRange
        {
            private TimeSpan _start;
            private TimeSpan _end;
        }
    }
}
