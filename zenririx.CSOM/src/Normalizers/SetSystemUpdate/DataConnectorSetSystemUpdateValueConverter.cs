/*
 * Holds a single data connector value, built from the typed value, from raw text or from any other
 * object. It writes the value as its lookup ID and lookup value separated by a semicolon.
 */
using System;
using System.Globalization;
using zenririx.CSOM.Normalizers.FieldValues;
using zenririx.CSOM.Normalizers.FromRaw.LookupConverters;

namespace zenririx.CSOM.Normalizers.SetSystemUpdate
{
    [SPFieldValueType("DataConnector")]
    public class DataConnectorSetSystemUpdateValueConverter : BaseSetSystemUpdateValueConverter<DataConnectorFieldLookupValue>
    {
        public DataConnectorSetSystemUpdateValueConverter(DataConnectorFieldLookupValue value, CultureInfo culture) : base(value, culture)
        {
        }

        public DataConnectorSetSystemUpdateValueConverter(object value, CultureInfo culture) : base(null, culture)
        {
            DataConnectorFieldLookupValue val = null;

            if (value != null)
            {
                if (value is DataConnectorFieldLookupValue)
                {
                    val = (DataConnectorFieldLookupValue)value;
                }
                else if (value is string)
                {
                    val = new DataConnectorFromRawValueConverter((string)value).Convert();
                }
                else
                {
                    // Other objects, such as a number, become the lookup ID text with no lookup
                    // value.
                    val = new DataConnectorFieldLookupValue(System.Convert.ToString(value), null);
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

            // A null part is concatenated as empty, so a value with no LookupValue ends with a
            // bare semicolon.
            return Value.LookupId + ";" + Value.LookupValue;
        }
    }
}
