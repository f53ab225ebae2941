/*
 * Turns raw text into a nullable bool. bool.TryParse accepts only true or false, in any case, so
 * "1", empty text or null give null.
 */
using System;

namespace zenririx.CSOM.Normalizers.FromRaw {

	[SPFieldValueType("Boolean")]
	public class BooleanFromRawValueConverter : BaseFromRawValueConverter<bool?> {

		public BooleanFromRawValueConverter(string value) : base(value) { }

		public override bool? Convert() {
			if (bool.TryParse(Value, out bool result))
				return result;

			return null;
		}
	}
}
