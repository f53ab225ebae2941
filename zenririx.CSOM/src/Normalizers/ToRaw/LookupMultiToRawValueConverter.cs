namespace zenririx.CSOM.Normalizers.ToRaw
{
    using Microsoft.SharePoint.Client;
    using System.Linq;

    [SPFieldValueType("LookupMulti")]
    [SPFieldValueType("DataConnectorSPListMulti")]
    public class LookupMultiToRawValueConverter : BaseToRawValueConverter<FieldLookupValue[]>
    {

        public LookupMultiToRawValueConverter(FieldLookupValue[] value) : base(value)
        {
        }
        public override string Convert()
        {
            if (this.Value == null)
            {
                return null;
            }

            // Each lookup is written as "id;#value", joined with ";#", e.g. "3;#A;#5;#B", as the
            // FromRaw converter reads it.
            return string.Join(";#", this.Value.Select(v => $"{v.LookupId};#{v.LookupValue}"));
        }
    }
}
