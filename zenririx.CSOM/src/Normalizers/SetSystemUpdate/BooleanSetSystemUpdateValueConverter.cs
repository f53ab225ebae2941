/*
 * Builds a nullable boolean from raw text or a number and lets the base write it as True or False.
 */
using System.Globalization;
using zenririx.CSOM.Normalizers.FromRaw;

namespace zenririx.CSOM.Normalizers.SetSystemUpdate
{
    [SPFieldValueType("Boolean")]
    public class BooleanSetSystemUpdateValueConverter : BaseSetSystemUpdateValueConverter<bool?>
    {
        public BooleanSetSystemUpdateValueConverter(string value, CultureInfo culture) : base(new BooleanFromRawValueConverter(value).Convert(), culture)
        {}

        /// <summary>
        /// Any nonzero number is true: 0 gives false and 2.5 gives true.
        /// </summary>
        public BooleanSetSystemUpdateValueConverter(double value, System.Globalization.CultureInfo culture) : base(value != 0, culture) { }
    }
}
