/*
 * Turns decoded data connector text into one id/text pair and keeps the id as a string. Empty or
 * null text gives null.
 */
using zenririx.CSOM.Normalizers.FieldValueProviders;
using zenririx.CSOM.Normalizers.FieldValues;
using System;

namespace zenririx.CSOM.Normalizers.FromRaw.LookupConverters {
	[SPFieldValueType("DataConnector")]
	public class DataConnectorFromRawValueConverter : BaseFromRawValueConverter<DataConnectorFieldLookupValue> {
		public DataConnectorFromRawValueConverter(string value) : base(value) {
			Value = DataConnectorValueProvider.DecodeValueFromDB(value);
		}

		public override DataConnectorFieldLookupValue Convert() {
			DataConnectorFieldLookupValue lookup = null;

			if (!string.IsNullOrEmpty(Value)) {
				var _id = string.Empty;
				var _val = string.Empty;

				// Only the first ;# splits. For example, "A7;#North;#x" gives id "A7" and text
				// "North;#x", and "A7;#" gives empty text.
				var ix = Value.IndexOf(";#");
				if (ix != -1) {
					_id = Value.Substring(0, ix);

					if (Value.Length > ix + 2) {
						_val = Value.Substring(ix + 2);
					}
				}
				else {
					// Without a separator the whole text is the id, so "A7" gives id "A7" and
					// empty text.
					_id = Value;
				}

				lookup = new DataConnectorFieldLookupValue(_id, _val);
			}

			return lookup;
		}
	}
}
