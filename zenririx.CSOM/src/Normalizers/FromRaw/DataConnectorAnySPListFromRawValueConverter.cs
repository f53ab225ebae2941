/*
 * Reads a data connector list column as an ordinary lookup. The constructor replaces Value with
 * its DB-decoded form, and Convert then reuses LookupFromRawValueConverter's id;#text parsing on
 * that decoded string.
 */
using zenririx.CSOM.Normalizers.FieldValueProviders;
using zenririx.CSOM.Normalizers.FieldValues;

namespace zenririx.CSOM.Normalizers.FromRaw {
	[SPFieldValueType("DataConnectorSPList")]
	public class DataConnectorAnySPListFromRawValueConverter : BaseFromRawValueConverter<FieldLookupValue> {
		public DataConnectorAnySPListFromRawValueConverter(string value) : base(value) {
			Value = DataConnectorValueProvider.DecodeValueFromDB(value);
		}

		public override FieldLookupValue Convert() {
			return new LookupFromRawValueConverter(Value).Convert();
		}
	}
}
