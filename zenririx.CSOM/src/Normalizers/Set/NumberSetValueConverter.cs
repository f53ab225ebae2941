/*
 * Set converter for Number and Currency columns. It writes the value in the factory's culture and
 * scales it by 100 when the column's JSON info marks it as a percentage.
 */
using zenririx.CSOM.ColumnDataRetrievers.JSONModels;
using Newtonsoft.Json;
using System;
using System.Globalization;

namespace zenririx.CSOM.Normalizers.Set
{
    [SPFieldValueType("Number")]
    [SPFieldValueType("Currency")]
    public class NumberSetValueConverter : BaseSetValueConverter<double?>
    {
        #region [ Public members ]

        public NumberSetValueConverter(double? value, System.Globalization.CultureInfo culture) : base(value, culture) { }

        /// <summary>
        /// Needed because a boxed double? arrives as a double, and the factory looks up
        /// constructors by runtime type.
        /// </summary>
        public NumberSetValueConverter(double value, System.Globalization.CultureInfo culture) : base(value, culture) { }

        /// <summary>
        /// double.TryParse without a provider uses the current thread culture, not Culture; a
        /// failed parse leaves Value null.
        /// </summary>
        public NumberSetValueConverter(string value, System.Globalization.CultureInfo culture) : base(null, culture)
        {
            double result;
            if (double.TryParse(value, out result))
            {
                Value = result;
            }
        }

        public override string Convert()
        {
            var result = Value;
            // FieldInfoJSON is set after construction, which is why scaling happens here. For
            // example, 0.25 with IsPercentage true becomes 25 and is written as "25".
            if ((!string.IsNullOrEmpty(FieldInfoJSON)) && (result.HasValue))
            {
                var jsonObject = JsonConvert.DeserializeObject<NumberColumnData>(FieldInfoJSON);
                result = jsonObject.IsPercentage ? Value * 100 : Value;
            }
            var cultureInfo = Culture != null ? Culture : CultureInfo.InvariantCulture; 
            // With a factory culture whose decimal separator is ',', 1.5 becomes "1,5". A null
            // result becomes an empty string.
            return System.Convert.ToString(result, cultureInfo);
        }
        #endregion
    }
}
