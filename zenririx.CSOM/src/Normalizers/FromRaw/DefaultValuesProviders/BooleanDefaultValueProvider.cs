/*
 * Supplies false as the fallback value for Boolean fields, which the factory finds by attribute.
 */
namespace zenririx.CSOM.Normalizers.FromRaw.DefaultValuesProviders {

	[SPFieldValueType("Boolean")]
	public class BooleanDefaultValueProvider : IDefaultValueProvider {
		public BooleanDefaultValueProvider() { }

		public object GetDefaultValue() => false;
	}
}
