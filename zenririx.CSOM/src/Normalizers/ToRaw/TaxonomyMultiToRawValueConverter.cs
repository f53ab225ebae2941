/*
 * Writes a multi-value managed metadata field as Label|TermID pairs joined by semicolons. Term
 * values given directly are first reshaped into a dictionary whose "results" entry holds one
 * dictionary per term, each with a Label and a TermID. This is the same shape Convert reads when a
 * dictionary is passed in.
 */
namespace zenririx.CSOM.Normalizers.ToRaw
{
    using Microsoft.SharePoint.Client;
    using Microsoft.SharePoint.Client.Taxonomy;
    using System.Collections.Generic;
    using System.Linq;

    [SPFieldValueType("TaxonomyFieldTypeMulti")]
    public class TaxonomyMultiToRawValueConverter : BaseToRawValueConverter<Dictionary<string, object>>
    {
        public TaxonomyMultiToRawValueConverter(Dictionary<string, object> value) : base(value)
        { }
        public TaxonomyMultiToRawValueConverter(IEnumerable<TaxonomyFieldValue> values) : base(transformToDictionary(values))
        { }

        /// <summary>
        /// A null sequence gives null. An empty sequence gives an empty "results" array, which
        /// Convert turns into null.
        /// </summary>
        private static Dictionary<string, object> transformToDictionary(IEnumerable<TaxonomyFieldValue> values)
        {
            if (values == null)
                return null;

            var toserializedList = values.Select(v => new Dictionary<string, object>()
            {
                ["Label"] = v.Label,
                ["TermID"] = v.TermGuid,
            }).ToArray();
            var result = new Dictionary<string, object>()
            {
                ["results"] = toserializedList
            };

            return result;

        }
        public override string Convert()
        {
            // A null or empty dictionary gives null.
            if (this.Value == null || this.Value.Keys.Count == 0)
            {
                return null;
            }

            string result = string.Empty;
            // A non-empty dictionary must hold a "results" key, because the indexer throws
            // otherwise. An array of term dictionaries still casts to object[] through array
            // covariance, while any other type gives null here.
            var rawValues = this.Value["results"] as object[];
            if (rawValues == null || rawValues.Length == 0)
            {
                return null;
            }

            // Each term entry is written as Label|TermID (other entries by their string form), joined with ";" and the trailing separator is trimmed.
            result = rawValues.Aggregate(result, (current, rawValue) => current + $"{toRawTerm(rawValue)};");
            // Terms A with g1 and B with g2 build "A|g1;B|g2;", and trimming gives "A|g1;B|g2".
            return result.TrimEnd(';');
        }

        private static string toRawTerm(object rawValue)
        {
            // An entry that is not a dictionary with both keys is written in its string form, and
            // a null entry as empty text.
            var term = rawValue as Dictionary<string, object>;
            if (term == null || !term.ContainsKey("Label") || !term.ContainsKey("TermID"))
                return $"{rawValue}";
            return $"{term["Label"]}|{term["TermID"]}";
        }
    }
}
