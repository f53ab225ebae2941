/*
 * Exposes a taxonomy field's value to expressions as TermId and Label, each a comma-joined list
 * taken from the terms parsed out of the field value. The raw value is read as a string of terms
 * separated by ';', each written as label and term id joined by '|'. GetTaxonomyFieldValues parses
 * it again on every property read, so both properties list the terms in the same order.
 */
namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.FieldsPlaceholders
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.SharePoint.Client.Taxonomy;
    using zenririx.CSOM.Normalizers;
    using zenririx.SPApps.Common.ServerExpressions.FieldsInfo;

    /// <summary>
    /// Reference to the field.
    /// </summary>
    [SPFieldValueType("TaxonomyFieldTypeMulti")]
    [SPFieldValueType("TaxonomyFieldType")]
    public class TaxonomyFieldPlaceHolder : FieldPlaceHolderContext
    {
        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TaxonomyFieldPlaceHolder"/> class.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="fieldInfo">The fieldinfo.</param>
        public TaxonomyFieldPlaceHolder(string key, FieldInfo fieldInfo) : base(key, fieldInfo)
        {
        }

        #endregion

        /// <summary>
        /// Gets the term identifier.
        /// </summary>
        [PlaceHolderContextDefinition("TermId", Key = "TermId")]
        public object TermId => string.Join(",", this.GetTaxonomyFieldValues().Select(t => t.TermGuid));

        /// <summary>
        /// Gets the label.
        /// </summary>
        [PlaceHolderContextDefinition("Label", Key = "Label")]
        public object Label => string.Join(",", this.GetTaxonomyFieldValues().Select(t => t.Label));

        /// <summary>
        /// Gets the taxonomy field values.
        /// </summary>
        private List<TaxonomyFieldValue> GetTaxonomyFieldValues()
        {
            List<TaxonomyFieldValue> taxonomyFields;
            string[] currentTermInfo;

            // A field value that is not a string becomes null here, so it is treated as empty and
            // both properties return an empty string.
            string multipleTaxonomyFieldValue = this.FieldValue as string;
            taxonomyFields = new List<TaxonomyFieldValue>();

            if (string.IsNullOrEmpty(multipleTaxonomyFieldValue))
            {
                return taxonomyFields;
            }

            // Example: "A|g1;B|g2" splits into two terms, so TermId gives "g1,g2" and Label gives
            // "A,B".
            var taxonomyFieldValues = multipleTaxonomyFieldValue.Split(';');

            foreach (string taxonomyFieldValue in taxonomyFieldValues)
            {
                currentTermInfo = taxonomyFieldValue.Split('|');

                // A piece with no '|' is skipped without error, and any parts after the second are
                // ignored.
                if (currentTermInfo.Length >= 2)
                {
                    string labelname = currentTermInfo[0];
                    string termGuid = currentTermInfo[1];

                    TaxonomyFieldValue fieldValue = new TaxonomyFieldValue()
                    {
                        Label = labelname,
                        TermGuid = termGuid,
                    };

                    taxonomyFields.Add(fieldValue);
                }
            }

            return taxonomyFields;
        }
    }
}
