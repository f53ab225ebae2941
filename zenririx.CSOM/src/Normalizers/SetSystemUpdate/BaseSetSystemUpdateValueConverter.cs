/*
 * Default converter from a typed field value to the text written on a system update. It needs no
 * server preparation and formats with the given culture, or with the invariant culture when none
 * is given.
 */
using System;
using zenririx.CSOM.Normalizers;
using Microsoft.SharePoint.Client;
using System.Globalization;

namespace zenririx.CSOM.Normalizers.SetSystemUpdate
{
    public class BaseSetSystemUpdateValueConverter<TValue> : SPFieldValueConverter<TValue, string>
    {
        public BaseSetSystemUpdateValueConverter(TValue value, CultureInfo culture) : base(value, culture)
        {
            if (this.Culture == null)
            {
                Culture = CultureInfo.InvariantCulture;
            }
        }

        public override bool PrepareData(ClientContext context)
        {
            return false;
        }

        public override string Convert()
        {
            // A null Value formats as an empty string.
            return System.Convert.ToString(Value, Culture);
        }
    }
}
