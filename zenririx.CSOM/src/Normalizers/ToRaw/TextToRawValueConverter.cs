/*
 * Passes a text field value through the base formatting, so null becomes an empty string.
 */
namespace zenririx.CSOM.Normalizers.ToRaw
{
    using Microsoft.SharePoint.Client;

    [SPFieldValueType("Text")]
    public class TextToRawValueConverter : BaseToRawValueConverter<string>
    {
        public TextToRawValueConverter(string value) : base(value)
        { }
    }
}
