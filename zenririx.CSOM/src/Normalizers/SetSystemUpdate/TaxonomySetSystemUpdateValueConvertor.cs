/*
 * Writes a single taxonomy term, given as a dictionary, as its label and term GUID separated by a
 * semicolon.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace zenririx.CSOM.Normalizers.SetSystemUpdate
{
    [SPFieldValueType("TaxonomyFieldType")]
    public class TaxonomySetSystemUpdateValueConvertor : BaseSetSystemUpdateValueConverter<Dictionary<string, object>>
    {
        public TaxonomySetSystemUpdateValueConvertor(Dictionary<string, object> value, CultureInfo culture) : base(value, culture)
        {
        }

        public override string Convert()
        {
            if (this.Value == null)
                return null;
            // Both the Label and TermGuid keys must be present, or the indexer throws.
            string key = $"{Value["Label"]};{Value["TermGuid"]}";
            return key;
        }
    }
}
