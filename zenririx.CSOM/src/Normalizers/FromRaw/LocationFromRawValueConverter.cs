/*
 * Converts raw location text to a FieldLocationValue by handing it entirely to
 * LocationValueProvider.Parse, the counterpart of FieldLocationValue.ToString.
 */
using zenririx.CSOM.Normalizers.FieldValueProviders;
using zenririx.CSOM.Normalizers.FieldValues;

namespace zenririx.CSOM.Normalizers.FromRaw {
	[SPFieldValueType("Location")]
	public class LocationFromRawValueConverter : BaseFromRawValueConverter<FieldLocationValue> {
		public LocationFromRawValueConverter(string value) : base(value) { }

		public override FieldLocationValue Convert() => LocationValueProvider.Parse(Value);
	}
}
