/*
 * Builds an ImageFieldValue from raw thumbnail text. When FieldInfoJSON describes the column, its
 * list's server-relative URL is passed to EnsureServerRelativeUrl. Null or empty text gives null
 * rather than an empty image.
 */
using Newtonsoft.Json;
using zenririx.CSOM.ColumnDataRetrievers.JSONModels;
using zenririx.PartnerPortal.Shared.ImageField;

namespace zenririx.CSOM.Normalizers.FromRaw {
	[SPFieldValueType("Thumbnail")]
	public class ImageFromRawValueConverter : BaseFromRawValueConverter<ImageFieldValue> {
		public ImageFromRawValueConverter(string value) : base(value) { }

		public override ImageFieldValue Convert() {
			if (!string.IsNullOrEmpty(Value)) {
				var img = new ImageFieldValue(Value);
				if (!string.IsNullOrEmpty(FieldInfoJSON)) {
					var fieldInfo = JsonConvert.DeserializeObject<ImageColumnData>(FieldInfoJSON);
					img.EnsureServerRelativeUrl(fieldInfo.ListServerRelativeUrl);
				}

				return img;
			}

			return null;
		}
	}
}
