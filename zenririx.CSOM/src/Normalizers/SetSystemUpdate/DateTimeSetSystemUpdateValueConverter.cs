/*
 * Writes a nullable date and time as text in the converter's culture, and reads raw text in
 * invariant format.
 */
using System;
using System.Globalization;

namespace zenririx.CSOM.Normalizers.SetSystemUpdate
{
    [SPFieldValueType("DateTime")]
    public class DateTimeSetSystemUpdateValueConverter : BaseSetSystemUpdateValueConverter<DateTime?>
    {
        public DateTimeSetSystemUpdateValueConverter(DateTime? value, CultureInfo culture) : base(value, culture){ }
        public DateTimeSetSystemUpdateValueConverter(DateTime value, CultureInfo culture) : base(value, culture) { }
        public DateTimeSetSystemUpdateValueConverter(string value, CultureInfo culture) : base(null, culture) 
        {
            DateTime tmp;
            // The raw text is parsed in the invariant format it is stored in. When parsing
            // fails, Value stays null.
            if (DateTime.TryParse(value, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out tmp))
            {
                this.Value = tmp;
            }
        }

        public override string Convert()
        {
            string result = null;

            // DateTime.MinValue is written as an empty string; a null Value never equals it and
            // goes to the base, which also yields an empty string.
            if (this.Value == DateTime.MinValue)
            {
                result = string.Empty;
            }
            else if (this.Value.HasValue)
            {
                // Uses the culture's general date and long time pattern; with no culture given,
                // that is the invariant culture's.
                result = Value.Value.ToString(Culture.DateTimeFormat);
            }
            else
            {
                result = base.Convert();
            }

            return result;
        }
    }
}
