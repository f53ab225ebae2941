/*
 * Writes a text field value through the base conversion, so null becomes an empty string.
 */
using System;
using System.Globalization;

namespace zenririx.CSOM.Normalizers.SetSystemUpdate
{
    [SPFieldValueType("Text")]
    public class TextSetSystemUpdateValueConverter : BaseSetSystemUpdateValueConverter<String>
    {
        public TextSetSystemUpdateValueConverter(string value, CultureInfo culture) : base(value, culture) { }

    }
}
