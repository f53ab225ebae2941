/*
 * Supplies integer zero as the fallback for both Number and Currency fields.
 */
namespace zenririx.CSOM.Normalizers.FromRaw.DefaultValuesProviders {
	[SPFieldValueType("Number")]
	[SPFieldValueType("Currency")]
	public class NumberDefaultValueProvider : IDefaultValueProvider {
		public NumberDefaultValueProvider() {

		}
		public object GetDefaultValue() => 0;
	}
}
