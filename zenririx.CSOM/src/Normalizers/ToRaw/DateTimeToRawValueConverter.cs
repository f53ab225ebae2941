/*
 * Turns a nullable date-time field value into text, with separate results for the minimum date, a
 * real date and null.
 */
namespace zenririx.CSOM.Normalizers.ToRaw
{
    using Microsoft.SharePoint.Client;
    using System;
    using System.Globalization;

    [SPFieldValueType("DateTime")]
    public class DateTimeToRawValueConverter : BaseToRawValueConverter<DateTime?>
    {
        public DateTimeToRawValueConverter(DateTime? value) : base(value)
        { }

        public DateTimeToRawValueConverter(DateTime value) : base(value)
        {
        }

        public override string Convert()
        {
            string result = null;
            // DateTime.MinValue counts as no date and gives an empty string, not a formatted
            // minimum date.
            if (this.Value == DateTime.MinValue)
            {
                result = string.Empty;
            }
            else if (this.Value.HasValue)
            {
                // Invariant formatting keeps the text the same whatever the current culture is.
                result = this.Value.Value.ToString(DateTimeFormatInfo.InvariantInfo);
            }
            else
            {
                // Only null reaches this branch, and the base turns it into an empty string.
                result = base.Convert();
            }
            return result;
        }
    }
}
