/*
 * Writes lookup multi values, for LookupMulti and DataConnectorSPListMulti fields, as one text.
 * Each value becomes "ID;value" and the pieces are joined by semicolons, so IDs 3 "A" and 5 "B"
 * give "3;A;5;B".
 */
using System.Globalization;
using System.Linq;
using Microsoft.SharePoint.Client;
using zenririx.CSOM.Normalizers.FromRaw;

namespace zenririx.CSOM.Normalizers.SetSystemUpdate
{
    [SPFieldValueType("LookupMulti")]
    [SPFieldValueType("DataConnectorSPListMulti")]
    public class LookupMultiSetSystemUpdateValueConverter: BaseSetSystemUpdateValueConverter<FieldLookupValue[]>
    {
        public LookupMultiSetSystemUpdateValueConverter(object [] value, CultureInfo culture) : base(null, culture)
        {
            if (value == null)
            {
                // A null array becomes an empty one, so Convert returns an empty string, not null.
                this.Value = new FieldLookupValue[0];
            }
            else
            {

                // Cast throws InvalidCastException if any element is not a FieldLookupValue.
                this.Value = value.Cast<FieldLookupValue>().ToArray();
            }
        }

        public LookupMultiSetSystemUpdateValueConverter(string value, CultureInfo culture) : base(null, culture)
        {
            var data = new LookupMultiFromRawValueConverter(value).Convert();
            if (data != null)
            {
                this.Value = data.Cast<FieldLookupValue>().ToArray();
            }
        }

        public override string Convert()
        {
            if (this.Value == null)
            {
                return null;
            }

            return string.Join(";",this.Value.Select(this.Convert));
        }

        private string Convert(FieldLookupValue val)
        {
            return new LookupSetSystemUpdateValueConverter(val, this.Culture).Convert();
        }
    }
}
