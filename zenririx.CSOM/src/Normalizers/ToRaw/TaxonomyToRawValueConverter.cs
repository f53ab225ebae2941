/*
 * Writes a single managed metadata value as Label|TermID. The value comes either from a prepared
 * dictionary or from a term value reshaped into one.
 */
namespace zenririx.CSOM.Normalizers.ToRaw
{
    using Microsoft.SharePoint.Client;
    using Microsoft.SharePoint.Client.Taxonomy;
    using System.Collections.Generic;

    [SPFieldValueType("TaxonomyFieldType")]
    public class TaxonomyToRawValueConverter : BaseToRawValueConverter<Dictionary<string, object>>
    {
        public TaxonomyToRawValueConverter(Dictionary<string, object> value) : base(value)
        { }

        public TaxonomyToRawValueConverter(TaxonomyFieldValue value) : base(transormToDictionary(value))
        { }

        /// <summary>
        /// A null term gives a null dictionary, which Convert returns as null.
        /// </summary>
        private static Dictionary<string, object> transormToDictionary(TaxonomyFieldValue value)
        {
            if (value == null)
                return null;
            return new Dictionary<string, object>()
            {
                ["Label"] = value.Label,
                ["TermID"] = value.TermGuid
            };
        }

        public override string Convert()
        {
            if (this.Value == null)
            {
                return null;
            }

            // Both keys must be present, because the indexer throws otherwise. The label Oslo
            // gives "Oslo|" followed by the term ID.
            return $"{this.Value["Label"]}|{this.Value["TermID"]}";
        }
    }
}
