/*
 * Writes numbers and currency amounts as text, scaling percentage columns by 100 first.
 */
using System.Globalization;
using Newtonsoft.Json;
using zenririx.CSOM.ColumnDataRetrievers.JSONModels;

namespace zenririx.CSOM.Normalizers.SetSystemUpdate
{
    [SPFieldValueType("Number")]
    [SPFieldValueType("Currency")]
    public class NumberSetSystemUpdateValueConverter : BaseSetSystemUpdateValueConverter<double?>
    {
        public NumberSetSystemUpdateValueConverter(double? value, CultureInfo culture) : base(value, culture){}
        public NumberSetSystemUpdateValueConverter(double value, CultureInfo culture) : base(value, culture){ }

        public NumberSetSystemUpdateValueConverter(string value, CultureInfo culture) : base(null, culture) 
        {
            double tmp;
            // Parsing uses the current thread culture, while Convert formats with the converter's
            // culture.
            if (double.TryParse(value, out tmp))
            {
                this.Value = tmp;
            }
        }

        public override string Convert()
        {
            var data = Value;

            // FieldInfoJSON describes the column; when it marks a percentage, the stored fraction
            // is scaled, so 0.25 is written as 25.
            if (!string.IsNullOrEmpty( this.FieldInfoJSON) && data.HasValue)
            {
                var fieldInfo = JsonConvert.DeserializeObject<NumberColumnData>(this.FieldInfoJSON);

                if (fieldInfo.IsPercentage)
                {
                    data = (Value * 100);
                }
            }

            // A null Value formats as an empty string.
            return System.Convert.ToString(data, Culture != null ?Culture: CultureInfo.InvariantCulture);
        }
    }
}
