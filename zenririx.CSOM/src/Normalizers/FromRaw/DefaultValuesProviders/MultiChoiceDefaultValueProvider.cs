/*
 * Supplies the MultiChoice fallback text, built from the ;# separator that the MultiChoice
 * converter splits on.
 */
namespace zenririx.CSOM.Normalizers.FromRaw.DefaultValuesProviders {
	[SPFieldValueType("MultiChoice")]
	public class MultiChoiceDefaultValueProvider : IDefaultValueProvider {
		public MultiChoiceDefaultValueProvider() {

		}
		public object GetDefaultValue() => ";#;#";
	}
}
