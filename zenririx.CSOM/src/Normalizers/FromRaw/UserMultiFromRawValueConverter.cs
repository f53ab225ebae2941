/*
 * Deserializes raw UserMulti JSON into an array of users. Empty or null text gives an empty array
 * instead of null.
 */
using Newtonsoft.Json;
using zenririx.CSOM.Normalizers.FieldValues;
using System;

namespace zenririx.CSOM.Normalizers.FromRaw {
	[SPFieldValueType("UserMulti")]
	public class UserMultiFromRawValueConverter : BaseFromRawValueConverter<RawUserData[]> {
		public UserMultiFromRawValueConverter(string value) : base(value) { }

		public override RawUserData[] Convert() {
			try {
				if (!string.IsNullOrEmpty(Value))
					return JsonConvert.DeserializeObject<RawUserData[]>(Value);
				else
					return new RawUserData[] { };
			}
			catch (Exception e) {
				// Parse errors are rethrown with the raw text in the message, keeping the original
				// as the inner exception.
				throw new Exception("Error parsing raw value: " + Value, e);
			}
		}
	}
}
