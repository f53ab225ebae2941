/*
 * Set converter for multi-value taxonomy columns. It accepts either a dictionary holding a
 * "Results" array or a single term dictionary with "TermGuid" and "Label". Each term is formatted
 * through TaxonomySetValueConvertor and followed by "; ".
 */
using zenririx.CSOM.Normalizers.Set;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zenririx.CSOM.Normalizers.Set
{
    [SPFieldValueType("TaxonomyFieldTypeMulti")]
    public class TaxonomyMultiSetValueConverter : BaseSetValueConverter<Dictionary<string, object>>
    {
        public TaxonomyMultiSetValueConverter(Dictionary<string, object> value, System.Globalization.CultureInfo culture) : base(value, culture)
        {

        }
        public override string Convert()
        {
            // A null dictionary, or one with no keys, gives null.
            bool flag = Value == null || Value.Keys.Count == 0;
            string result;
            if (flag)
            {
                result = null;
            }
            else
            {
                string strResult = string.Empty;
                object[] array = null;
                object obj;
                if (Value.TryGetValue("Results", out obj))
                {
                    // If "Results" is not an object array, the as-cast gives null and the result
                    // is null.
                    array = (obj as object[]);
                }
                else
                {
                    object obj2;
                    object obj3;
                    if (Value.TryGetValue("TermGuid", out obj2) && Value.TryGetValue("Label", out obj3))
                    {
                        // A bare term is wrapped in an array so that the single-term and
                        // multi-term cases share the aggregation below.
                        array = new object[] { Value };
                    }
                }
                // When there are no usable terms the result is null, not an empty string.
                bool flag2 = array == null || array.Length == 0;
                if (flag2)
                {
                    result = null;
                }
                else
                {
                    strResult = array.Aggregate(strResult, (s, o) => s + new TaxonomySetValueConvertor(o as Dictionary<string, object>, Culture).Convert() + "; ");
                    strResult = strResult.TrimEnd(new char[] { ';' });
                    result = strResult;
                }
            }
            return result;
        }
    }
}
