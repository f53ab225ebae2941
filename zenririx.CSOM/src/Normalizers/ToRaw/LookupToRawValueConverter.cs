namespace zenririx.CSOM.Normalizers.ToRaw
{
    using Microsoft.SharePoint.Client;

    [SPFieldValueType("Lookup")]
    [SPFieldValueType("DataConnectorSPList")]
    public class LookupToRawValueConverter : BaseToRawValueConverter<FieldLookupValue>
    {
        public LookupToRawValueConverter(FieldLookupValue value) : base(value)
        {
        }

        /// <summary>
        /// Produces "id;#value", e.g. "4;#Oslo", as the FromRaw converter reads it; null stays null.
        /// </summary>
        public override string Convert()
        {
            if (this.Value == null)
            {
                return null;
            }

            return $"{Value.LookupId};#{Value.LookupValue}";
        }
    }
}
