/*
 * Supplies an empty string as the fallback value for Text fields.
 */
namespace zenririx.CSOM.Normalizers.FromRaw.DefaultValuesProviders {
	[SPFieldValueType("Text")]
	public class TextDefaultValueProvider : IDefaultValueProvider {
		public TextDefaultValueProvider() {

		}
		public object GetDefaultValue() => string.Empty;
	}
}
