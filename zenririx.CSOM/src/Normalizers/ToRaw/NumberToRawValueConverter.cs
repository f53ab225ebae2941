/*
 * Turns a number or currency value into invariant-culture text, scaling it by 100 when the column
 * information marks it as a percentage.
 */
namespace zenririx.CSOM.Normalizers.ToRaw
{
    using ColumnDataRetrievers.JSONModels;
    using Microsoft.SharePoint.Client;
    using Newtonsoft.Json;
    using System;
    using System.Globalization;

    [SPFieldValueType("Number")]
    [SPFieldValueType("Currency")]
    public class NumberToRawValueConverter : BaseToRawValueConverter<double?>
    {
        public NumberToRawValueConverter(double? value) : base(value)
        {
        }

        public override string Convert()
        {

            var transformedValue = this.Value;
            // Scaling needs both column information and a value; a null value ends as an empty
            // string.
            if (!string.IsNullOrEmpty(this.FieldInfoJSON) && transformedValue.HasValue)
            {
                var numberData = JsonConvert.DeserializeObject<NumberColumnData>(this.FieldInfoJSON);
                // For a percentage column 0.25 becomes 25 and is written "25"; otherwise it is
                // written "0.25".
                transformedValue = numberData.IsPercentage ? this.Value * 100 : this.Value;
            }

            return System.Convert.ToString(transformedValue, CultureInfo.InvariantCulture);
        }
    }
}
