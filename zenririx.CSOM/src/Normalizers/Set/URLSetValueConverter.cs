/*
 * Set converter for URL columns that uses the text form "url, description" for both input and
 * output.
 */
using Microsoft.SharePoint.Client;
using System;

namespace zenririx.CSOM.Normalizers.Set
{
    [SPFieldValueType("URL")]
    public class URLSetValueConverter : BaseSetValueConverter<FieldUrlValue>
    {
        #region [ Public members ]

        public URLSetValueConverter(FieldUrlValue value, System.Globalization.CultureInfo culture) : base(value, culture) { }

        /// <summary>
        /// A FieldUrlValue is kept. A non-empty string is split at the first ", ", so "U, Home
        /// page" gives Url "U" and Description "Home page"; a string without ", " becomes the Url
        /// with an empty Description. Null, an empty string or any other type leaves Value null.
        /// </summary>
        public URLSetValueConverter(object value, System.Globalization.CultureInfo culture) : base(null, culture)
        {
            FieldUrlValue fieldUrlValue = null;
            if (value != null)
            {
                if (value is FieldUrlValue)
                {
                    fieldUrlValue = (FieldUrlValue)value;
                }
                else if (value is string && !string.IsNullOrEmpty((string)value))
                {
                    int num = (value as string).IndexOf(", ");
                    if (num != -1)
                    {
                        string url = ((string)value).Substring(0, num);
                        string description = (value as string).Substring(num + 2);
                        fieldUrlValue = new FieldUrlValue
                        {
                            Url = url,
                            Description = description
                        };
                    }
                    else
                    {
                        string url2 = (string)value;
                        fieldUrlValue = new FieldUrlValue
                        {
                            Url = url2,
                            Description = string.Empty
                        };
                    }
                }
            }
            Value = fieldUrlValue;
        }
        public override string Convert()
        {
            bool isNull = Value == null;
            string result;
            if (isNull)
            {
                result = null;
            }
            else
            {
                // Only a null Description drops the separator. A value built from the string "U"
                // has an empty Description, so it is written back as "U, ". A null Url with a null
                // Description gives an empty string.
                bool flag = Value.Description == null;
                if (flag)
                {
                    result = Value.Url;
                    if (result == null)
                    {
                        result = string.Empty;
                    }
                }
                else
                {
                    result = Value.Url + ", " + Value.Description;
                }
            }
            return result;
        }
    }
    #endregion
}
