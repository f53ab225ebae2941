/*
 * Turns a multi-person field value into the JSON text of a RawUserData array. Input arrives as
 * ready RawUserData, as an array of single values, or as text. Arrays and text are split into one
 * UserSetValueConverter per person. PrepareData lets each child queue its lookup on the
 * ClientContext. Convert, called once that query has run, collects each child's RawUserData and
 * serializes it, unless raw data was given up front, in which case that data is written as is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using System.Web.Script.Serialization;
using System.Security.AccessControl;
using zenririx.CSOM.Normalizers.FieldValues;

namespace zenririx.CSOM.Normalizers.Set
{
    [SPFieldValueType("UserMulti")]
    public class UserMultiSetValueConverter: BaseSetValueConverter<FieldUserValue[]>
    {
        /// <summary>
        /// Set when the input already carries resolved user data; Convert then uses it and ignores
        /// the child converters.
        /// </summary>
        private RawUserData[] _rawData;
        List<UserSetValueConverter> _userSetValueConvertor = new List<UserSetValueConverter>();

        public UserMultiSetValueConverter(RawUserData[] value, System.Globalization.CultureInfo culture) : base(null, culture)
        {
            _rawData = value;
        }

        public UserMultiSetValueConverter(Array value, System.Globalization.CultureInfo culture) : base(null, culture)
        {
            foreach (var item in value)
            {
                if (item != null)
                {
                    // Activator picks the UserSetValueConverter constructor that matches each
                    // item's runtime type, so FieldUserValue, RawUserData, double and string items
                    // each get their own parsing; null items are skipped.
                    _userSetValueConvertor.Add((UserSetValueConverter)Activator.CreateInstance(typeof(UserSetValueConverter), item, this.Culture));
                }
            }
        }

        public UserMultiSetValueConverter(string value, System.Globalization.CultureInfo culture) : base(null, culture)
        {
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    _rawData = JsonConvert.DeserializeObject<RawUserData[]>(value);
                }
                catch (Exception)
                {

                    // Text that is not a JSON RawUserData array, such as "12,15", lands here and
                    // is split on commas; each piece, "12" and "15", is then read by
                    // UserSetValueConverter as an ID, JSON or name.
                    var values = value.Split(',');

                    _userSetValueConvertor.AddRange(values.Select(s => new UserSetValueConverter(s, this.Culture)));
                }
            }
        }

        public override bool PrepareData(ClientContext context)
        {
            if (this.Value != null)
            {
                _userSetValueConvertor.AddRange(Value.Select(s => new UserSetValueConverter(s, this.Culture)));
            }

            bool result = false;

            // True when any child queued a load, which must be executed on the context before
            // Convert can read its results.
            foreach (var converter in _userSetValueConvertor)
            {
                if (converter.PrepareData(context))
                {
                    result = true;
                }
            }

            return result;
        }

        public override string Convert()
        {
            // Children that resolved nothing return null, and those nulls stay in the serialized
            // array.
            RawUserData[] data = _rawData ?? _userSetValueConvertor.Select(s => s.GetRawUserData()).ToArray();
            if (!data.HasItems())
            {
                return null;
            }

            var jSerializer = new JavaScriptSerializer();
            return jSerializer.Serialize(data);
        }
    }
}
