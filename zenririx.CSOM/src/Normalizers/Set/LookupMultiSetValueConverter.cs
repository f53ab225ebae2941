/*
 * Set converter for LookupMulti and DataConnectorSPListMulti columns. It normalises input to an
 * array of client FieldLookupValue items, item by item from an object array or from a string via
 * LookupMultiFromRawValueConverter, and joins each item's "id;value" form with ';'.
 */
using zenririx.CSOM.Normalizers.FromRaw;
using zenririx.CSOM.Normalizers.FromRaw.LookupConverters;
using Microsoft.SharePoint.Client;
using System;
using System.Linq;

namespace zenririx.CSOM.Normalizers.Set
{
    [SPFieldValueType("LookupMulti")]
    [SPFieldValueType("DataConnectorSPListMulti")]
    public class LookupMultiSetValueConverter : BaseSetValueConverter<FieldLookupValue[]>
    {
        #region [ Public members ]

        public LookupMultiSetValueConverter(object[] value, System.Globalization.CultureInfo culture) : base(null, culture)
        {
            if (value != null)
            {
                Value = (from p in value select ProcessValueObject(p)).ToArray();
            }
            else
            {
                // A null array becomes an empty array, so Convert returns an empty string rather
                // than null.
                Value = new FieldLookupValue[0];
            }
        }

        public LookupMultiSetValueConverter(string value, System.Globalization.CultureInfo culture) : base(null, culture)
        {

            // The parser returns the project's FieldValues.FieldLookupValue type, which the query
            // below casts element by element to the client FieldLookupValue held in Value. A null
            // result leaves Value null, and Convert then returns null.
            FieldValues.FieldLookupValue[] convertValue = new LookupMultiFromRawValueConverter(value).Convert();
            if (convertValue != null)
            {
                object[] array = convertValue;
                Value = (from FieldLookupValue p in array select p).ToArray();
            }
        }

        public override string Convert()
        {
            if (Value == null)
            {
                return null;
            }
            // Ids 4 and 9 with values "X" and none give "4;X;9;".
            return string.Join(";", Value.Select(x => ConvertLookup(x)));
        }

        /// <summary>
        /// A FieldLookupValue is kept as it is, 7 or "7" gives LookupId 7, and "abc" or null gives
        /// an empty FieldLookupValue, so this path never adds a null entry.
        /// </summary>
        private FieldLookupValue ProcessValueObject(object s)
        {
            FieldLookupValue fieldLookupValue = new FieldLookupValue();
            if (s is FieldLookupValue)
            {
                fieldLookupValue = (FieldLookupValue)s;
            }
            else
            {
                int result;
                if (int.TryParse(System.Convert.ToString(s), out result))
                {
                    fieldLookupValue = new FieldLookupValue
                    {
                        LookupId = result
                    };
                }
            }
            return fieldLookupValue;
        }
        #endregion

        #region [ Private members ]

        /// <summary>
        /// The argument's static type is FieldLookupValue, so the typed constructor is chosen and
        /// the item is not parsed again.
        /// </summary>
        private string ConvertLookup(FieldLookupValue value)
        {
            LookupSetValueConverter lookupSetValueConverter = new LookupSetValueConverter(value, Culture);
            return lookupSetValueConverter.Convert();
        }
        #endregion
    }
}
