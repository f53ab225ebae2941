/*
 * Parses lookup text in id;#value form into a FieldLookupValue. Empty or null text gives null.
 */
using zenririx.CSOM.Normalizers.FieldValues;
using System;

namespace zenririx.CSOM.Normalizers.FromRaw {
	[SPFieldValueType("Lookup")]
	public class LookupFromRawValueConverter : BaseFromRawValueConverter<FieldLookupValue> {
		public LookupFromRawValueConverter(string value) : base(value) { }

		public override FieldLookupValue Convert() {
			FieldLookupValue lookup = null;

			if (!string.IsNullOrEmpty(Value)) {

				var _id = 0;
				var _val = string.Empty;

				int ix = Value.IndexOf(";#");
				if (ix != -1) {

					// "5;#Apple" gives (5, "Apple"), and "5;#" gives (5, "").
					if (int.TryParse(Value.Substring(0, ix), out int __id)) {
						_id = __id;

						if (Value.Length > ix + 2) {
							_val = Value.Substring(ix + 2);
						}
					}
				} else {//try to parse just the integer
					if (int.TryParse(Value, out int __id)) {
						_id = __id;
					}
				}

				// A zero or unparsable id keeps the full raw text as the value. For example,
				// "abc;#x" gives (0, "abc;#x"), and so does "0;#x" give (0, "0;#x").
				if (_id != 0) {
					lookup = new FieldLookupValue(_id, _val);
				} else {//seems like the LookupType column is a text column?
					lookup = new FieldLookupValue(0, Value);
				}
			}

			return lookup;
		}
	}
}
