/*
 * Fallbacks for data connector fields. The single type returns the same ;#-separated text as the
 * Lookup default, and the multi type returns an empty string, which its converter turns into an
 * empty array.
 */
namespace zenririx.CSOM.Normalizers.FromRaw.DefaultValuesProviders {
	[SPFieldValueType("DataConnector")]
	public class DataConnectorDefaultValueProvider : IDefaultValueProvider {
		public DataConnectorDefaultValueProvider() {

		}
		public object GetDefaultValue() => "0;#;#";
	}

	[SPFieldValueType("DataConnectorMulti")]
	public class DataConnectorMultiDefaultValueProvider : IDefaultValueProvider {
		public DataConnectorMultiDefaultValueProvider() {

		}
		public object GetDefaultValue() => string.Empty;
	}
}
