/*
 * Turns a nullable double into a culture-formatted string with at most three decimals and no
 * trailing fractional zeros, or an empty string when there is no value. Trailing zeros are removed
 * from the part after the culture's decimal separator, and that part is dropped entirely if
 * nothing remains.
 */
using System;
using System.Globalization;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Localizers
{
    /// <summary>
    /// Localizes double values
    /// </summary>
    public class NumberLocalizer : BaseLocalizer<double?>
    {
        public NumberLocalizer(double value, CultureInfo culture)
            : base(  value, culture)
        {
        }

        public NumberLocalizer(double? value, CultureInfo culture)
            : base(value, culture)
        {
        }

        /// <summary>
        /// Localizes the value - returns string with localized double value
        /// </summary>
        /// <returns>Localized string value</returns>
        public override string Localize()
        {
            if (this.Value != null)
            {
                // "#0.###" keeps at least one integer digit and rounds to at most three decimals,
                // so 3.14159 becomes "3.142" and 0.5 becomes "0.5" under a culture using ".".
                string result = this.Value.Value.ToString("#0.###", this.Culture.NumberFormat);
                
                string decimalDelimiter = this.Culture.NumberFormat.NumberDecimalSeparator;
                if (result.Contains(decimalDelimiter))
                {
                    // The part after the last separator is the fractional one. For "12.50", parts
                    // are "12" and "50" and the fraction becomes "5", giving "12.5".
                    string[] parts = result.Split(new string[] { decimalDelimiter }, StringSplitOptions.None);
                    int decimalIndex = parts.Length - 1;
                    parts[decimalIndex] = this.StripZeros(parts[decimalIndex]);
                    if (string.IsNullOrEmpty(parts[decimalIndex]))
                    {
                        // For "7.0" the fraction strips to empty and is dropped, so the join
                        // yields "7" with no trailing separator.
                        Array.Resize(ref parts, decimalIndex);
                    }

                    result = string.Join(decimalDelimiter, parts);
                }
                               
                return result; 
            }

            return string.Empty;
        }

        private string StripZeros(string value)
        {
             // Removes every trailing "0", so "500" becomes "5" and "000" becomes an empty string.
             while (value.EndsWith("0"))
            {
                value = value.Substring(0, value.Length - 1);
            }

            return value;
        }
    }
}
