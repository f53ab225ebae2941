/*
 * Text fields keep the raw string, because the base ChangeType to string returns it as it is.
 */
namespace zenririx.CSOM.Normalizers.FromRaw {
	[SPFieldValueType("Text")]
	public class TextFromRawValueConverter : BaseFromRawValueConverter<string> {
		public TextFromRawValueConverter(string value) : base(value) { }
	}
}
