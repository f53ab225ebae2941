/*
 * Reads raw user JSON as an array and returns its first entry. Empty text gives null.
 */
using Newtonsoft.Json;
using zenririx.CSOM.Normalizers.FieldValues;
using System;

namespace zenririx.CSOM.Normalizers.FromRaw {
	[SPFieldValueType("User")]
	public class UserFromRawValueConverter : BaseFromRawValueConverter<RawUserData> {
		public UserFromRawValueConverter(string value) : base(value) { }

		public override RawUserData Convert() {
			try {
				if (!string.IsNullOrEmpty(Value))
					return JsonConvert.DeserializeObject<RawUserData[]>(Value)[0];
				else
					return null;
			}
			catch (Exception e) {
				// Any failure, including an empty array, is rethrown with the raw text in the
				// message and the original as the inner exception.
				throw new Exception("Error parsing raw value: " + Value, e);
			}
		}
	}
}
