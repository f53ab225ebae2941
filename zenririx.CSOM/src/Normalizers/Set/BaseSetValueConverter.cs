/*
 * Base for Set converters. It falls back to the invariant culture when none is given, returns
 * false from PrepareData, and formats the value with Convert.ToString in that culture.
 */
using System;

namespace zenririx.CSOM.Normalizers.Set
{
    public class BaseSetValueConverter<TValue> : SPFieldValueConverter<TValue, string>
    {
        public BaseSetValueConverter(TValue value, System.Globalization.CultureInfo culture) : base(value, culture)
        {
            if (Culture == null)
            {
                Culture = System.Globalization.CultureInfo.InvariantCulture;
            }
        }

        public override bool PrepareData(Microsoft.SharePoint.Client.ClientContext context)
        {
            return false;
        }

        public override string Convert()
        {
            // TValue is unconstrained, so this binds to Convert.ToString(object, IFormatProvider),
            // which returns an empty string for a null Value.
            return System.Convert.ToString(Value, Culture);
        }
    }
}
