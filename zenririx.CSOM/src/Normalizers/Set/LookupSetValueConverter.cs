/*
 * Set converter for single Lookup and DataConnectorSPList columns. It turns varied input into one
 * client FieldLookupValue, writes it as "id;value", and treats two values as different only when
 * their ids differ.
 */
using zenririx.CSOM.Normalizers.FromRaw;
using zenririx.CSOM.Normalizers.FromRaw.LookupConverters;
using Microsoft.SharePoint.Client;
using System;

namespace zenririx.CSOM.Normalizers.Set
{
    [SPFieldValueType("Lookup")]
    [SPFieldValueType("DataConnectorSPList")]
    public class LookupSetValueConverter : BaseSetValueConverter<FieldLookupValue>
    {
        #region [ Public members ]

        public LookupSetValueConverter(FieldLookupValue value, System.Globalization.CultureInfo culture) : base(value, culture) { }

        /// <summary>
        /// A FieldLookupValue is kept and a string is parsed by LookupFromRawValueConverter. Any
        /// other value becomes a lookup only when its text parses as an int, so 7 gives LookupId 7,
        /// while 7.5 leaves Value null.
        /// </summary>
        public LookupSetValueConverter(object value, System.Globalization.CultureInfo culture) : base(null, culture)
        {
            FieldLookupValue result = null;
            if (value != null)
            {
                if (value is FieldLookupValue)
                {
                    result = (FieldLookupValue)value;
                }
                else if (value is string)
                {
                    result = new LookupFromRawValueConverter((string)value).Convert();
                }
                else
                {
                    int lookupId;
                    if (int.TryParse(System.Convert.ToString(value), out lookupId))
                    {
                        result = new FieldLookupValue
                        {
                            LookupId = lookupId
                        };
                    }
                }
            }
            Value = result;
        }

        public override string Convert()
        {
            if (Value == null)
            {
                return null;
            }
            // string.Format writes a null LookupValue as empty, so id 7 with no value gives "7;";
            // both multi-value Set converters join these strings.
            return string.Format("{0};{1}", Value.LookupId, Value.LookupValue);
        }

        /// <summary>
        /// Only the id before the first ';' is compared, so "7;A" against "7;B" gives false. Null
        /// and empty both become null. A non-empty string without ';' makes Substring throw.
        /// </summary>
        public override bool UpdateNeeded(string newValueConverted, string originalValueConverted)
        {
            string strA = !string.IsNullOrEmpty(newValueConverted) ? newValueConverted.Substring(0, newValueConverted.IndexOf(';')) : null;
            string strB = !string.IsNullOrEmpty(originalValueConverted) ? originalValueConverted.Substring(0, originalValueConverted.IndexOf(';')) : null;
            return strA != strB;
        }
        #endregion
    }
}
