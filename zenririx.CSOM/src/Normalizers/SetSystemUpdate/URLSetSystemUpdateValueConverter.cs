/*
 * Reads a hyperlink field value from a FieldUrlValue or from "URL, description" text, and writes
 * it back in that same comma-and-space form.
 */
using Microsoft.SharePoint.Client;
using System.Globalization;

namespace zenririx.CSOM.Normalizers.SetSystemUpdate
{
    [SPFieldValueType("URL")]
    public class URLSetSystemUpdateValueConverter : BaseSetSystemUpdateValueConverter<FieldUrlValue>
    {
        public URLSetSystemUpdateValueConverter(FieldUrlValue value, CultureInfo culture) : base(value, culture){}

        public URLSetSystemUpdateValueConverter(object value, CultureInfo culture) : base(null, culture) 
        {
            FieldUrlValue val = null;

            if (value != null)
            {
                if (value is FieldUrlValue)
                {
                    val = (FieldUrlValue)value;
                }
                else if (value is string && !string.IsNullOrEmpty((string)value))
                {
                    var tmp = (value as string).IndexOf(",");

                    if (tmp != -1)
                    {
                        var url = ((string)value).Substring(0, tmp);
                        // The description starts two characters after the comma, skipping the
                        // comma and the space that Convert writes. "/docs, Home" gives URL "/docs"
                        // and description "Home", while "/docs," gives an empty description.
                        var description = (value as string).Length > tmp + 1 ? (value as string).Substring(tmp + 2) : string.Empty;

                        val = new FieldUrlValue() { Url = url, Description = description };
                    }
                    else
                    {
                        var rawValue = (string)value;
                        // Text with no comma is taken entirely as the URL.
                        val = new FieldUrlValue() { Url = rawValue, Description = string.Empty };
                    }
                }
            }

            this.Value = val;
        }

        public override string Convert()
        {
            if (this.Value == null)
                return null;

            // A null description writes only the URL. Otherwise the URL and description are joined
            // by a comma and a space.
            return this.Value.Description == null ? this.Value.Url ?? string.Empty : this.Value.Url + ", " + this.Value.Description;
        }
    }
}
