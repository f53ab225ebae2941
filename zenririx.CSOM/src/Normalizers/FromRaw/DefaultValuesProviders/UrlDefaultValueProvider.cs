/*
 * Supplies ";#", which URLFromRawValueConverter reads as an empty Url and an empty Description.
 */
namespace zenririx.CSOM.Normalizers.FromRaw.DefaultValuesProviders {
	[SPFieldValueType("URL")]
	public class UrlDefaultValueProvider : IDefaultValueProvider {
		public UrlDefaultValueProvider() {

		}
		public object GetDefaultValue() => ";#";
	}
}
