/*
 * Supplies an empty JSON array as the UserMulti fallback, which deserializes to no users.
 */
namespace zenririx.CSOM.Normalizers.FromRaw.DefaultValuesProviders {
	[SPFieldValueType("UserMulti")]
	public class UserMultiDefaultValueProvider : IDefaultValueProvider {
		public UserMultiDefaultValueProvider() {

		}
		public object GetDefaultValue() => "[]";
	}
}
