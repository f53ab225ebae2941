/*
 * Fallbacks for lookup fields. Each class also serves the matching data connector list type
 * through a second attribute. Single lookups get text in the id;#value layout, and multi lookups
 * get an empty string.
 */
namespace zenririx.CSOM.Normalizers.FromRaw.DefaultValuesProviders {
	[SPFieldValueType("Lookup")]
	[SPFieldValueType("DataConnectorSPList")]
	public class LookupDefaultValueProvider : IDefaultValueProvider {
		public LookupDefaultValueProvider() {

		}
		public object GetDefaultValue() => "0;#;#";
	}

	[SPFieldValueType("LookupMulti")]
	[SPFieldValueType("DataConnectorSPListMulti")]
	public class LookupMultiDefaultValueProvider : IDefaultValueProvider {
		public LookupMultiDefaultValueProvider() {

		}
		public object GetDefaultValue() => string.Empty;
	}
}
