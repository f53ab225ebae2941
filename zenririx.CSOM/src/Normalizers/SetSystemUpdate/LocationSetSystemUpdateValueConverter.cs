/*
 * Converts a location field value to and from text. LocationValueProvider both parses any incoming
 * object and formats the result, so the text format is defined there.
 */
using System;
using System.Globalization;
using zenririx.CSOM.Normalizers.FieldValues;
using zenririx.CSOM.Normalizers.FieldValueProviders;

namespace zenririx.CSOM.Normalizers.SetSystemUpdate
{
    [SPFieldValueType("Location")]
    public class LocationSetSystemUpdateValueConverter : BaseSetSystemUpdateValueConverter<FieldLocationValue>
    {
        public LocationSetSystemUpdateValueConverter(FieldLocationValue value, CultureInfo culture) : base(value, culture)
        {
        }


        public LocationSetSystemUpdateValueConverter(object value, CultureInfo culture) : base(null, culture)
        {
            this.Value = LocationValueProvider.Parse(value);
        }


        public override string Convert()
        {
            return LocationValueProvider.ToString(Value);
        }
    }
}
