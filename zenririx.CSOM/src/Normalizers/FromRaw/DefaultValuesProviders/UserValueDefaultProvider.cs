/*
 * Supplies an empty JSON object as the fallback text for User fields.
 */
namespace zenririx.CSOM.Normalizers.FromRaw.DefaultValuesProviders {
	[SPFieldValueType("User")]
	public class UserValueDefaultProvider : IDefaultValueProvider {
		public UserValueDefaultProvider() {

		}
		public object GetDefaultValue() => "{}";
	}
}
