/*
 * Formats a location field value by passing it, null included, to LocationValueProvider.ToString
 * and returning that provider's text unchanged.
 */
namespace zenririx.CSOM.Normalizers.ToRaw
{
    using Microsoft.SharePoint.Client;
    using Normalizers.FieldValueProviders;
    using Normalizers.FieldValues;

    [SPFieldValueType("Location")]
    public class LocationToRawValueConverter : BaseToRawValueConverter<FieldLocationValue>
    {

        public LocationToRawValueConverter(FieldLocationValue value) : base(value)
        { }

        public override string Convert()
        {
            return LocationValueProvider.ToString(this.Value);
        }
    }
}
