/*
 * A CSOM URL value whose string form is just the Url, leaving out Description.
 */
namespace zenririx.CSOM.Normalizers.FieldValues {
	public class FieldURLValue : Microsoft.SharePoint.Client.FieldUrlValue {
		public FieldURLValue() {

		}

		public override string ToString() {
			return Url;
		}
	}
}
