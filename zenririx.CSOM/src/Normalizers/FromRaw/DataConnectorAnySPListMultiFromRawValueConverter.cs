/*
 * The multi-value counterpart. The constructor swaps Value for its DB-decoded text, which Convert
 * splits into id/text pairs through LookupMultiFromRawValueConverter, so the same integer-id rules
 * apply.
 */
using zenririx.CSOM.Normalizers.FieldValueProviders;
using zenririx.CSOM.Normalizers.FieldValues;

namespace zenririx.CSOM.Normalizers.FromRaw {
	[SPFieldValueType("DataConnectorSPListMulti")]
	public class DataConnectorAnySPListMultiFromRawValueConverter : BaseFromRawValueConverter<FieldLookupValue[]> {
		public DataConnectorAnySPListMultiFromRawValueConverter(string value) : base(value) {
			Value = DataConnectorValueProvider.DecodeValueFromDB(value);
		}

		public override FieldLookupValue[] Convert() {
			return new LookupMultiFromRawValueConverter(Value).Convert();
		}
	}
}
