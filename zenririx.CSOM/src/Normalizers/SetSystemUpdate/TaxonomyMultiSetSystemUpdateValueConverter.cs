/*
 * Writes a multi-value taxonomy field as the "Label;TermGuid" pairs of all its terms, joined by
 * semicolons. The field arrives as a dictionary whose Results entry holds one dictionary per term.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;


namespace zenririx.CSOM.Normalizers.SetSystemUpdate
{
    [SPFieldValueType("TaxonomyFieldTypeMulti")]
    public class TaxonomyMultiSetSystemUpdateValueConverter : BaseSetSystemUpdateValueConverter<Dictionary<string, object>>
    {
        public TaxonomyMultiSetSystemUpdateValueConverter(Dictionary<string, object> value, CultureInfo culture) : base(value, culture)
        { }

        public override string Convert()
        {
            if (this.Value == null || this.Value.Keys.Count == 0)
                return null;
            string key = string.Empty;
            // A non-empty dictionary must contain a Results key, or the indexer throws.
            var val = this.Value["Results"] as object[];
            if (val == null || val.Length == 0)
            {
                return null;
            }

            key = val.Aggregate(key, (s, o) => s + new TaxonomySetSystemUpdateValueConvertor(o as Dictionary<string, object>, this.Culture).Convert() + ";");
            // Removes the semicolon appended after the last term.
            return key.TrimEnd(';');
        }

    }
}
