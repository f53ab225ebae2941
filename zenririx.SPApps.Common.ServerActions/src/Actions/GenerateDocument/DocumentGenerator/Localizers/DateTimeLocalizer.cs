using System;
using System.Globalization;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Localizers
{
    /// <summary>
    /// Localizes DateTime values
    /// </summary>
    public class DateTimeLocalizer : BaseLocalizer<DateTime?>
    {
        public DateTimeLocalizer(DateTime value, CultureInfo culture)
            : base(value, culture)
        {
        }

        public DateTimeLocalizer(DateTime? value, CultureInfo culture)
            : base(value, culture)
        {
        }

        /// <summary>
        /// Localizes the value - returns string with localized date and time value
        /// </summary>
        /// <returns>Localized string value</returns>
        public override string Localize()
        {
            string result = String.Empty;
            // A value of DateTime.MinValue is treated as "no date" and renders as an empty string,
            // the same as null.
            if (this.Value == DateTime.MinValue)
            {
                result = String.Empty;
            }
            else if (this.Value != null)
            {
                // A value exactly at midnight is shown as a date only, so a real midnight time
                // also loses its time part.
                if (this.Value.Value.TimeOfDay == TimeSpan.Zero)
                {
                    // when DateTime value is a date only - do not include time in returned value
                    string dateStringFormat = this.Culture.DateTimeFormat.ShortDatePattern ?? string.Empty;
                    result = this.Value.Value.ToString(dateStringFormat, this.Culture.DateTimeFormat);
                }
                else
                {
                    // when DateTime value is date and time - set both dat and time formatting
                    string dateTimeStringFormat = this.Culture.DateTimeFormat.ShortDatePattern + " " + this.Culture.DateTimeFormat.ShortTimePattern;
                    // The pattern is built from the culture's short date and short time patterns
                    // joined by a space, and is formatted with that same culture.
                    result = this.Value.Value.ToString(dateTimeStringFormat, this.Culture.DateTimeFormat);
                }
            }

            return result;
        }
    }
}
