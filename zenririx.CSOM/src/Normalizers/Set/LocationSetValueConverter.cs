/*
 * Set converter for Location columns. A typed value is stored directly, any other input goes
 * through LocationValueProvider.Parse, and Convert writes the value with
 * LocationValueProvider.ToString.
 */
using zenririx.CSOM.Normalizers.FieldValueProviders;
using zenririx.CSOM.Normalizers.FieldValues;
using Microsoft.SharePoint.Client;
using System;

namespace zenririx.CSOM.Normalizers.Set
{
    [SPFieldValueType("Location")]
    public class LocationSetValueConverter : BaseSetValueConverter<FieldLocationValue>
    {
        #region [ Public members ]

        public LocationSetValueConverter(FieldLocationValue value, System.Globalization.CultureInfo culture) : base(value, culture) { }

        public LocationSetValueConverter(object value, System.Globalization.CultureInfo culture) : base(null, culture)
        {
            Value = LocationValueProvider.Parse(value);
        }
        public override string Convert()
        {
            return LocationValueProvider.ToString(Value);
        }
    }
    #endregion
}
