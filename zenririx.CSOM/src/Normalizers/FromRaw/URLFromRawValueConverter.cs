/*
 * Splits raw URL text at the first ;# into Url and Description. Empty or null text gives null.
 */
using zenririx.CSOM.Normalizers.FieldValues;

namespace zenririx.CSOM.Normalizers.FromRaw {
	[SPFieldValueType("URL")]
	public class URLFromRawValueConverter : BaseFromRawValueConverter<FieldURLValue> {
		public URLFromRawValueConverter(string value) : base(value) { }

		public override FieldURLValue Convert() {
			FieldURLValue url = null;

			if (!string.IsNullOrEmpty(Value)) {

				// "A;#Home" gives Url A and Description Home, and "A;#" gives an empty
				// Description. Text without ;# becomes the Url alone.
				int ix = Value.IndexOf(";#");
				if (ix != -1) {
					var _url = Value.Substring(0, ix);
					var _des = Value.Substring(ix + 2);

					url = new FieldURLValue() {
						Url = _url,
						Description = _des
					};
				} else {
					url = new FieldURLValue() {
						Url = Value,
						Description = string.Empty
					};
				}
			}

			return url;
		}
	}
}
