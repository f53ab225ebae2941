/*
 * Parses raw text as a nullable DateTime using invariant-culture formats, so the result does not
 * depend on the server's locale. Unparsable or null text gives null.
 */
using System;

namespace zenririx.CSOM.Normalizers.FromRaw {
	[SPFieldValueType("DateTime")]
	public class DateTimeFromRawValueConverter : BaseFromRawValueConverter<DateTime?> {
		public DateTimeFromRawValueConverter(string value) : base(value) { }

		public override DateTime? Convert() => 
			DateTime.TryParse(Value, System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.None, out var result)
				? result
				: (DateTime?)null;
	}
}
