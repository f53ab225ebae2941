/*
 * Set converter for MultiChoice columns that joins the chosen values with ';', so "Red" and "Blue"
 * give "Red;Blue". A null array gives an empty string, and null items become empty entries.
 */
using zenririx.CSOM.ColumnDataRetrievers.JSONModels;
using System;

namespace zenririx.CSOM.Normalizers.Set
{
    [SPFieldValueType("MultiChoice")]
    public class MultiChoiceSetValueConverter : BaseSetValueConverter<object[]>
    {
        public MultiChoiceSetValueConverter(object[] value, System.Globalization.CultureInfo culture) : base(value, culture)
        {

        }
        public override string Convert()
        {
            bool flag = Value != null;
            string result;
            if (flag)
            {
                result = string.Join(";", Value);
            }
            else
            {
                result = string.Empty;
            }
            return result;
        }
    }
}
