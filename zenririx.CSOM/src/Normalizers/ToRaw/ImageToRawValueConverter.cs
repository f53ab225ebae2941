/*
 * Serializes an image field value, first giving it the list's server-relative URL when column
 * information is available; a null value gives null.
 */
namespace zenririx.CSOM.Normalizers.ToRaw
{
    using ColumnDataRetrievers.JSONModels;
    using Microsoft.SharePoint.Client;
    using PartnerPortal.Shared.ImageField;

    using Newtonsoft.Json;
    [SPFieldValueType("Thumbnail")]
    public class ImageToRawValueConverter : BaseToRawValueConverter<ImageFieldValue>
    {
        public ImageToRawValueConverter(ImageFieldValue value) : base(value)
        {
        }

        public override string Convert()
        {
            if (this.Value == null)
            {
                return null;
            }

            // The column information JSON is read as image column data, and its list
            // server-relative URL is passed to the value before serializing.
            if (!string.IsNullOrEmpty(this.FieldInfoJSON))
            {
                var imageColData = JsonConvert.DeserializeObject<ImageColumnData>(this.FieldInfoJSON);
                this.Value.EnsureServerRelativeUrl(imageColData.ListServerRelativeUrl);
            }

            return this.Value.Serialize();
        }
    }
}
