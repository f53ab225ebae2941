/*
 * Writes a multi-value data connector field as one semicolon-joined text, converting each value
 * with LookupSetSystemUpdateValueConverter.
 */
using System.Globalization;
using System.Linq;
using zenririx.CSOM.Normalizers.FieldValues;
using zenririx.CSOM.Normalizers.FromRaw.LookupConverters;

namespace zenririx.CSOM.Normalizers.SetSystemUpdate
{
    [SPFieldValueType("DataConnectorMulti")]
    public class DataConnectorMultiSetSystemUpdateValueConverter: BaseSetSystemUpdateValueConverter<DataConnectorFieldLookupValue[]>
    {
        public DataConnectorMultiSetSystemUpdateValueConverter(object[] value, CultureInfo culture) : base(null, culture)
        {
            if (value == null)
            {
                // A null array becomes an empty one, so Convert returns an empty string instead of
                // null.
                this.Value = new DataConnectorFieldLookupValue[0];
            }
            else
            {

                // Cast throws InvalidCastException if any element is not a
                // DataConnectorFieldLookupValue.
                this.Value = value.Cast<DataConnectorFieldLookupValue>().ToArray();
            }
        }

        public DataConnectorMultiSetSystemUpdateValueConverter(string value, CultureInfo culture) : base(null, culture)
        {
            var data = new DataConnectorMultiFromRawValueConverter(value).Convert();
            // When the raw text yields nothing, Value stays null and Convert returns null.
            if (data != null)
            {
                this.Value = data.Cast<DataConnectorFieldLookupValue>().ToArray();
            }
        }

        public override string Convert()
        {
            if (this.Value == null)
            {
                return null;
            }

            return string.Join(";", this.Value.Select(this.Convert));
        }

        private string Convert(DataConnectorFieldLookupValue val)
        {
            // The object cast selects the constructor that checks the value's runtime type.
            return new LookupSetSystemUpdateValueConverter((object)val, this.Culture).Convert();
        }
    }
}
