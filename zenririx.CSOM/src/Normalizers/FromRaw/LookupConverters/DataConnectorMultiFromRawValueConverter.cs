/*
 * Splits decoded data connector text into id/text pairs and keeps the ids as strings. Empty or
 * null text gives an empty array.
 */
using zenririx.CSOM.Normalizers.FieldValueProviders;
using zenririx.CSOM.Normalizers.FieldValues;
using System;
using System.Collections.Generic;

namespace zenririx.CSOM.Normalizers.FromRaw.LookupConverters {
	[SPFieldValueType("DataConnectorMulti")]
	public class DataConnectorMultiFromRawValueConverter : BaseFromRawValueConverter<DataConnectorFieldLookupValue[]> {
		public DataConnectorMultiFromRawValueConverter(string value) : base(value) {
			Value = DataConnectorValueProvider.DecodeValueFromDB(value);
		}

		public override DataConnectorFieldLookupValue[] Convert() {
			var res = new List<DataConnectorFieldLookupValue>();
			if (!string.IsNullOrEmpty(Value)) {
				var vals = Value.Split(new[] { ";#" }, StringSplitOptions.None);
				// Elements are taken two at a time, so "1;#A;#2;#B" gives (1,A) and (2,B). With an
				// odd count, as in "1;#A;#2", the last id gets empty text.
				for (int i = 0; i < vals.Length; i = i + 2) {
					res.Add(
						new DataConnectorFieldLookupValue(
							vals[i],
							i + 1 == vals.Length ? string.Empty : vals[i + 1]
						)
					);
				}
			}

			return res.ToArray();
		}
	}
}
