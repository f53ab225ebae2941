/*
 * Lets converters build a CSOM lookup value from an id and text, and ToString gives only the text.
 */
using Microsoft.SharePoint.Client;
using Newtonsoft.Json.Linq;
using System.IO;

namespace zenririx.CSOM.Normalizers.FieldValues {
	public class FieldLookupValue : Microsoft.SharePoint.Client.FieldLookupValue {
		public FieldLookupValue(int lookupId, string lookupValue) {
			// The inherited LookupId and LookupValue are filled by reading a compact JSON object
			// back through the client runtime's JsonReader into FromJson, with no context.
			TextReader _e = new StringReader(
				new JObject{
					new JProperty("LookupId", lookupId),
					new JProperty("LookupValue", lookupValue)
				}.ToString(Newtonsoft.Json.Formatting.None)
			);
			using(_e){
				FromJson(new JsonReader(_e, (ClientRuntimeContext)null));
			}
		}

		public override string ToString() {
			return LookupValue;
		}
	}
}
