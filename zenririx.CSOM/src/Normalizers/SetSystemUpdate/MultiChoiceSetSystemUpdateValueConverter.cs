/*
 * Writes multi-choice selections joined by semicolons, so "Red" and "Blue" give "Red;Blue".
 */
using System;
using System.Linq;
using zenririx.CSOM.Normalizers;
using System.Globalization;

namespace zenririx.CSOM.Normalizers.SetSystemUpdate
{
    [SPFieldValueType("MultiChoice")]
    public class MultiChoiceSetSystemUpdateValueConverter : BaseSetSystemUpdateValueConverter<object[]>
    {
        public MultiChoiceSetSystemUpdateValueConverter(object[] value, CultureInfo culture) : base(value, culture) { }
        public override string Convert()
        {
            if (this.Value != null)
            {
                string key = String.Join(";", this.Value);
                return key;
            }

            // A null array gives an empty string rather than null.
            return string.Empty;
        }
    }
}
