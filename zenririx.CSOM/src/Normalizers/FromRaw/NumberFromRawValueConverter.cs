/*
 * Parses invariant-culture number text for Number and Currency fields into a nullable double,
 * which is null when the text cannot be parsed.
 */
using Newtonsoft.Json;
using zenririx.CSOM.ColumnDataRetrievers.JSONModels;
using System;
using System.Globalization;

namespace zenririx.CSOM.Normalizers.FromRaw {
	[SPFieldValueType("Number")]
	[SPFieldValueType("Currency")]
	public class NumberFromRawValueConverter : BaseFromRawValueConverter<double?> {
		public NumberFromRawValueConverter(string value) : base(value) { }

		public override double? Convert() {
			if (double.TryParse(Value, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out double value)) {
				//convert percentage
				if (!string.IsNullOrEmpty(FieldInfoJSON)) {
					var fieldInfo = JsonConvert.DeserializeObject<NumberColumnData>(FieldInfoJSON);
					// Columns flagged as percentages in FieldInfoJSON are divided by 100, so "50"
					// becomes 0.5. Without field info the value is unchanged.
					value = fieldInfo.IsPercentage ? (value / 100) : value;
				}
				return value;
			}

			return null;
		}
	}
}
