/*
 * Supplies the Location fallback, taken from Constants.LocationComplexJsonDefaultValue.
 */
namespace zenririx.CSOM.Normalizers.FromRaw.DefaultValuesProviders {
	[SPFieldValueType("Location")]
	public class LocationDefaultValueProvider : IDefaultValueProvider {
		public LocationDefaultValueProvider() {
		}

		public object GetDefaultValue() => Constants.LocationComplexJsonDefaultValue;
	}
}
