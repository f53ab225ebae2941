/*
 * Registers Boolean columns for Set. A string is parsed by BooleanFromRawValueConverter, and a
 * number is true when nonzero, so 0 gives false and 2 gives true.
 */
using zenririx.CSOM.Normalizers.FromRaw;
using System;

namespace zenririx.CSOM.Normalizers.Set
{
    [SPFieldValueType("Boolean")]
    public class BooleanSetValueConverter : BaseSetValueConverter<bool?>
    {
        #region [ Public members ]

        public BooleanSetValueConverter(string value, System.Globalization.CultureInfo culture) : base(new BooleanFromRawValueConverter(value).Convert(), culture) { }

        public BooleanSetValueConverter(double value, System.Globalization.CultureInfo culture) : base(value != 0, culture) { }

        #endregion
    }
}
