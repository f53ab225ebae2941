/*
 * Splits lookup text into id/value pairs, parsing each id as an integer. Empty or null text gives
 * an empty array.
 */
using zenririx.CSOM.Normalizers.FieldValues;
using System;
using System.Collections.Generic;

namespace zenririx.CSOM.Normalizers.FromRaw {
	[SPFieldValueType("LookupMulti")]
	public class LookupMultiFromRawValueConverter : BaseFromRawValueConverter<FieldLookupValue[]> {
		public LookupMultiFromRawValueConverter(string value) : base(value) { }

		public override FieldLookupValue[] Convert() {
			var res = new List<FieldLookupValue>();
			if (!string.IsNullOrEmpty(Value)) {
				var vals = Value.Split(new[] { ";#" }, StringSplitOptions.None);
				// "1;#A;#2;#B" gives (1,A) and (2,B). An id that is not an integer makes
				// Convert.ToInt32 throw FormatException.
				for (int i = 0; i < vals.Length; i = i + 2) {
					res.Add(
						new FieldLookupValue(
							System.Convert.ToInt32(vals[i]),
							i + 1 == vals.Length ? string.Empty : vals[i + 1]
						)
					);
				}
			}

			return res.ToArray();
		}
	}
}
