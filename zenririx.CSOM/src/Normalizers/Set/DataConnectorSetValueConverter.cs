/*
 * Set converter for single DataConnector columns. It writes values as "id;value" and decides
 * whether an update is needed by comparing only the id part.
 */
using zenririx.CSOM.Normalizers.FieldValues;
using zenririx.CSOM.Normalizers.FromRaw.LookupConverters;
using Microsoft.SharePoint.Client;
using System;

namespace zenririx.CSOM.Normalizers.Set
{
    [SPFieldValueType("DataConnector")]
    public class DataConnectorSetValueConverter : BaseSetValueConverter<DataConnectorFieldLookupValue>
    {
        #region [ Public members ]

        public DataConnectorSetValueConverter(DataConnectorFieldLookupValue value, System.Globalization.CultureInfo culture) : base(value, culture) { }

        /// <summary>
        /// A DataConnectorFieldLookupValue is kept, a string is parsed by
        /// DataConnectorFromRawValueConverter, and any other non-null value is passed as text to
        /// the DataConnectorFieldLookupValue constructor. Null stays null.
        /// </summary>
        public DataConnectorSetValueConverter(object value, System.Globalization.CultureInfo culture) : base(null, culture)
        {
            DataConnectorFieldLookupValue result = null;
            if (value != null)
            {
                if (value is DataConnectorFieldLookupValue)
                {
                    result = (DataConnectorFieldLookupValue)value;
                }
                else if (value is string)
                {
                    result = new DataConnectorFromRawValueConverter((string)value).Convert();
                }
                else
                {
                    result = new DataConnectorFieldLookupValue(System.Convert.ToString(value), null);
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
            // Concatenation turns a null LookupValue into nothing, so id 12 with no value gives
            // "12;".
            return Value.LookupId + ";" + Value.LookupValue;
        }

        /// <summary>
        /// Only the text before the first ';' is compared, so "12;Alpha" against "12;Beta" needs no
        /// update, while "12;Alpha" against "13;Alpha" does. Null and empty both become null. Text
        /// from Convert always contains ';'; a non-empty string without one makes Substring throw.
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
