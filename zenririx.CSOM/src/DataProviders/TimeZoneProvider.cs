/*
 * Maps the SharePoint web's regional time zone to a system TimeZoneInfo and converts times to and
 * from it. Both conversions read the web's time zone description on every call. They then match it
 * against the system zones through GetSystemTimeZone, which falls back to UTC when nothing
 * matches.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace zenririx.CSOM.DataProviders
{
    public class TimeZoneProvider : BaseDataProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeZoneProvider"/> class.
        /// </summary>
        /// <param name="context"></param>
        public TimeZoneProvider(ClientContext context) : base(context) { }

        public TimeZoneInfo GetCurrentSPTimeZone()
        {
            Microsoft.SharePoint.Client.TimeZone timeZone = Web.RegionalSettings.TimeZone;
            // Only the description is loaded, and it is the sole input to the matching below.
            timeZone.EnsureProperty(tz => tz.Description);
            return GetSystemTimeZone(timeZone.Description);
        }

        public DateTime ConvertUtcToCurrentSPTime(DateTime dateTime)
        {
            TimeZoneInfo timeZone = GetCurrentSPTimeZone();
            // Setting the kind to Unspecified keeps TimeZoneInfo from rejecting a value marked
            // Local, so the value is read as UTC whatever its original kind.
            dateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified);
            return TimeZoneInfo.ConvertTimeFromUtc(dateTime, timeZone);
        }

        public DateTime ConvertCurrentSPTimeToUtc(DateTime dateTime)
        {
            TimeZoneInfo timeZone = GetCurrentSPTimeZone();
            // The same kind reset means the value is read as wall-clock time in the SharePoint
            // zone, whatever its original kind.
            dateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified);
            return TimeZoneInfo.ConvertTimeToUtc(dateTime, timeZone);
        }

        /// <summary>
        /// Finds the system time zone by id when supplied
        /// </summary>
        /// <param name="timeZoneId">The time zone id.</param>
        /// <returns>TimeZoneInfo instance when the timeZoneId is supplied or null</returns>
        public static TimeZoneInfo FindSystemTimeZoneById(string timeZoneId)
        {
            TimeZoneInfo info = null;

            if (!string.IsNullOrEmpty(timeZoneId))
            {
                // Any lookup failure, such as an unknown id, yields null instead of an exception.
                try
                {
                    info = TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
                }
                catch (Exception)
                {
                }
            }

            return info;
        }

        public static TimeZoneInfo GetSystemTimeZone(string spTimeZoneName)
        {
            var timeZones = TimeZoneInfo.GetSystemTimeZones();

            // The first try looks for a zone whose StandardName equals the name, or equals the
            // name with " Time" turned into " Standard Time".
            var timeZone = timeZones
                .FirstOrDefault(z => z.StandardName == spTimeZoneName ||
                    z.StandardName == spTimeZoneName.Replace(" Time", " Standard Time"));

            if (timeZone == null)
            {
                string spTimeZoneName2 = spTimeZoneName.Replace(" Time", " Standard Time");
                if (spTimeZoneName != spTimeZoneName2)
                    timeZone = timeZones.FirstOrDefault(z => z.StandardName == spTimeZoneName2);
            }

            if (timeZone == null)
            {
                // Next, the name is split at the first ')'. For "(UTC+01:00) Amsterdam; Berlin and
                // Rome", the prefix is "(UTC+01:00)" and the short names are "Amsterdam", "Berlin"
                // and "Rome".
                int bracketPos = spTimeZoneName.IndexOf(')');
                if (-1 != bracketPos)
                {
                    string bracketText = spTimeZoneName.Substring(0, bracketPos + 1).Trim();
                    IEnumerable<string> tzShortNames = spTimeZoneName.Substring(bracketPos + 1).Trim()
                        .Split(new string[] { "; ", " and " }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(s => s.Trim())
                        .Where(s => !string.IsNullOrEmpty(s));


                    if (tzShortNames.Any())
                    {
                        // The lookarounds stop a short name from matching inside a longer word. A
                        // zone must start with the prefix and contain one of the names.
                        string tzShortNamesPattern = $@"(?<![\w])({string.Join("|", tzShortNames.Select(s => Regex.Escape(s)))})(?![\w])";
                        timeZone = timeZones.FirstOrDefault(z => z.DisplayName.StartsWith(bracketText) && Regex.IsMatch(z.DisplayName, tzShortNamesPattern));
                    }

                    if (timeZone == null)
                    {
                        // If no name matches, the first zone with the same UTC prefix is taken,
                        // which may be a different region with that offset.
                        timeZone = timeZones.FirstOrDefault(z => z.DisplayName.StartsWith(bracketText));
                    }
                }
            }

            if (timeZone == null)
            {
                // UTC is the last resort, so a call that completes never returns null.
                timeZone = TimeZoneInfo.Utc;
            }

            return timeZone;
        }
    }
}
