/*
 * Writes a hyperlink value as its URL, followed by a comma, a space and the description when one
 * is set.
 */
namespace zenririx.CSOM.Normalizers.ToRaw
{
    using Microsoft.SharePoint.Client;

    [SPFieldValueType("URL")]
    public class URLToRawValueConverter : BaseToRawValueConverter<FieldUrlValue>
    {
        public URLToRawValueConverter(FieldUrlValue value) : base(value)
        {
        }

        public override string Convert()
        {
            if (this.Value == null)
            {
                // A null value goes to the base, which gives an empty string.
                return base.Convert();
            }

            // Url /sites/a with description Docs gives "/sites/a, Docs". With no description, a
            // null Url gives empty text.
            return this.Value.Description == null
            ? (this.Value.Url ?? string.Empty)
            : $"{this.Value.Url}, {this.Value.Description}";
        }
    }
}
