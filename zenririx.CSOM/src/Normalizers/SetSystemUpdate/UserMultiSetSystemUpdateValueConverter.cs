/*
 * Writes a multi-person field value as semicolon-joined text for a system update. As in the Set
 * variant, input is either ready RawUserData or is split into one
 * UserSetSystemUpdateValueConverter per person, and their PrepareData calls run first. Convert
 * then takes each person's RawUserData, either from the raw array or from each child's userData.
 * It passes each one through a new UserSetSystemUpdateValueConverter and joins the results.
 */
using zenririx.CSOM.Normalizers.FieldValues;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using System.Globalization;


namespace zenririx.CSOM.Normalizers.SetSystemUpdate
{
    [SPFieldValueType("UserMulti")]
    public class UserMultiSetSystemUpdateValueConverter : BaseSetSystemUpdateValueConverter<FieldUserValue[]>
    {
        private RawUserData[] _rawData;
        List<UserSetSystemUpdateValueConverter> _userSetValueConvertor = new List<UserSetSystemUpdateValueConverter>();

        public UserMultiSetSystemUpdateValueConverter(RawUserData[] value, CultureInfo culture) : base(null, culture)
        {
            _rawData = value;
        }

        public UserMultiSetSystemUpdateValueConverter(Array value, CultureInfo culture) : base(null, culture)
        {
            foreach (var item in value)
            {
                if (item != null)
                {
                    // Activator chooses the constructor that matches each item's runtime type; a
                    // type with no matching constructor throws MissingMethodException.
                    _userSetValueConvertor.Add((UserSetSystemUpdateValueConverter)Activator.CreateInstance(typeof(UserSetSystemUpdateValueConverter), item, this.Culture));
                }
            }
        }

        public UserMultiSetSystemUpdateValueConverter(string value, System.Globalization.CultureInfo culture) : base(null, culture)
        {
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    _rawData = JsonConvert.DeserializeObject<RawUserData[]>(value);
                }
                catch (Exception)
                {

                    // Text that is not a JSON RawUserData array, such as "12,15", is split on
                    // commas, and each piece gets its own converter.
                    var values = value.Split(',');

                    _userSetValueConvertor.AddRange(values.Select(s => new UserSetSystemUpdateValueConverter(s, this.Culture)));
                }
            }
        }

        public override bool PrepareData(ClientContext context)
        {
            if (this.Value != null)
            {
                _userSetValueConvertor.AddRange(Value.Select(s => new UserSetSystemUpdateValueConverter(s, this.Culture)));
            }

            bool result = false;

            // Every child's PrepareData runs, and the result is true if any of them queued work on
            // the context.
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
            // Raw data given to the constructor takes precedence over the child converters.
            var data = _rawData ?? _userSetValueConvertor.Select(s => s.userData).ToArray();

            if (!data.HasItems())
            {
                return null;
            }

            // Each element is a RawUserData, so this calls the Convert overload that returns text.
            return string.Join(";", data.Select(s => Convert(s)));
        }

        private UserSetSystemUpdateValueConverter Convert(string s)
        {
            return new UserSetSystemUpdateValueConverter(s, this.Culture);
        }

        private UserSetSystemUpdateValueConverter Convert(FieldUserValue s)
        {
            return new UserSetSystemUpdateValueConverter(s, this.Culture);
         
        }

        private string Convert(RawUserData s)
        {
            return new UserSetSystemUpdateValueConverter(s, this.Culture).Convert();
        }
    }
}
