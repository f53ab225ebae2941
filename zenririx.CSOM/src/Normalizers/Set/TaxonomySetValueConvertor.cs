/*
 * Set converter for single taxonomy columns that writes a term as "Label|TermGuid", so Label
 * "Finance" with TermGuid g gives "Finance|g".
 */
using System;
using System.Collections.Generic;

namespace zenririx.CSOM.Normalizers.Set
{
    [SPFieldValueType("TaxonomyFieldType")]
    public class TaxonomySetValueConvertor : BaseSetValueConverter<Dictionary<string, object>>
    {

        public TaxonomySetValueConvertor(Dictionary<string, object> value, System.Globalization.CultureInfo culture) : base(value, culture)
        {
        }
        public override string Convert()
        {
            // A null dictionary gives null.
            bool flag = Value == null;
            string result;
            if (flag)
            {
                result = null;
            }
            else
            {
                string strResult = string.Empty;
                Dictionary<string, object> labelAndTermId = Value;
                object obj;
                // A "Results" wrapper is replaced by its first element, so only the first term is
                // written.
                if (labelAndTermId.TryGetValue("Results", out obj))
                {
                    labelAndTermId = ((obj as object[])[0] as Dictionary<string, object>);
                }
                object obj2;
                object obj3;
                // If either key is missing, the result is an empty string rather than null.
                if (labelAndTermId.TryGetValue("TermGuid", out obj2) && labelAndTermId.TryGetValue("Label", out obj3))
                {
                    strResult = string.Format("{0}|{1}", obj3, obj2);
                }
                result = strResult;
            }
            return result;
        }
    }
}
