/*
 * Set converter for DateTime columns that formats dates with the culture the factory built.
 */
using System;
using System.Globalization;

namespace zenririx.CSOM.Normalizers.Set
{
    [SPFieldValueType("DateTime")]
    public class DateTimeSetValueConverter : BaseSetValueConverter<DateTime?>
    {
        #region [ Public members ]

        public DateTimeSetValueConverter(DateTime? value, System.Globalization.CultureInfo culture) : base(value, culture) { }

        /// <summary>
        /// Needed because a boxed DateTime? arrives as a DateTime, and the factory looks up
        /// constructors by the value's runtime type.
        /// </summary>
        public DateTimeSetValueConverter(DateTime value, System.Globalization.CultureInfo culture) : base(value, culture) { }

        /// <summary>
        /// Parsed with invariant format info; text that fails to parse leaves Value null.
        /// </summary>
        public DateTimeSetValueConverter(string value, System.Globalization.CultureInfo culture) : base(null, culture)
        {
            DateTime result;
            if (DateTime.TryParse(value, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out result))
            {
                Value = result;
            }
        }

        public override string Convert()
        {
            string result = null;
            // This is a lifted comparison, so null is not equal to MinValue. MinValue and null
            // both end up as an empty string, null by way of the base Convert.
            if (Value == DateTime.MinValue)
            {
                result = string.Empty;
            }
            else if (Value.HasValue)
            {
                // ToString(IFormatProvider) uses the general "G" format: the culture's short date
                // pattern followed by its long time pattern.
                result = Value.Value.ToString(Culture.DateTimeFormat);
            }
            else
            {
                result = base.Convert();
            }
            return result;
        }
    }
    #endregion
}
