/*
 * Chosen by column name for FolderChildCount, ItemChildCount and UniqueId, it wraps the raw text
 * in a lookup with id 0, so its ToString returns that text unchanged.
 */
using zenririx.CSOM.Normalizers.FieldValues;

namespace zenririx.CSOM.Normalizers.FromRaw {
	[SPFieldValueByName("FolderChildCount")]
	[SPFieldValueByName("ItemChildCount")]
	[SPFieldValueByName("UniqueId")]
	public class ItemChildCountFromRawValueConverter : BaseFromRawValueConverter<FieldLookupValue> {
		public ItemChildCountFromRawValueConverter(string value) : base(value) {
		}

		public override FieldLookupValue Convert() => new FieldLookupValue(0, Value);
	}
}
