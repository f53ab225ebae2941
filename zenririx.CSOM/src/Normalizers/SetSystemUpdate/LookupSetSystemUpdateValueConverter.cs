/*
 * Holds a single lookup value, for Lookup and DataConnectorSPList fields, and writes it as
 * "ID;value".
 */
using System;
using System.Globalization;
using Microsoft.SharePoint.Client;
using zenririx.CSOM.Normalizers.FromRaw;

namespace zenririx.CSOM.Normalizers.SetSystemUpdate
{
    [SPFieldValueType("Lookup")]
    [SPFieldValueType("DataConnectorSPList")]
    public class LookupSetSystemUpdateValueConverter : BaseSetSystemUpdateValueConverter<FieldLookupValue>
    {
        public LookupSetSystemUpdateValueConverter(FieldLookupValue value, CultureInfo culture) : base(value, culture)
        {
        }

        public LookupSetSystemUpdateValueConverter(object value, CultureInfo culture) : base(null, culture)
        {
            FieldLookupValue val = null;

            if (value != null)
            {
                if (value is FieldLookupValue)
                {
                    val = (FieldLookupValue)value;
                }
                else if (value is string)
                {
                    val = new LookupFromRawValueConverter((string)value).Convert();
                }
                else
                {
                    int lookupId;
                    // Numbers go through their text form: 12 gives LookupId 12, while 12.5 or any
                    // non-integer leaves Value null.
                    if (int.TryParse(System.Convert.ToString(value), out lookupId))
                    {
                        val = new FieldLookupValue() { LookupId = lookupId };
                    }
                }
            }

            this.Value = val;
        }

        public override string Convert()
        {
            if (this.Value == null)
            {
                return null;
            }

            // A missing LookupValue leaves a trailing semicolon, so ID 12 alone gives "12;".
            return $"{Value.LookupId};{Value.LookupValue}";
        }
    }
}
