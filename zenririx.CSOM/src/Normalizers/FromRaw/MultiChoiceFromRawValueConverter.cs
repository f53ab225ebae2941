/*
 * Splits raw choice text on ;# and keeps empty entries: "A;#B" gives [A, B], empty text gives one
 * empty string, and null gives none.
 */
using System;

namespace zenririx.CSOM.Normalizers.FromRaw {
	[SPFieldValueType("MultiChoice")]
	public class MultiChoiceFromRawValueConverter : BaseFromRawValueConverter<object[]> {
		public MultiChoiceFromRawValueConverter(string value) : base(value) { }

		public override object[] Convert() =>
			Value != null
				? Value.Split(new[] { ";#" }, StringSplitOptions.None)
				: new string[] { }
			;
	}
}
