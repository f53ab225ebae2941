/*
 * Writes several lookup values as ID and value pairs, all joined by single semicolons.
 */
namespace zenririx.CSOM.Normalizers.ToRaw
{
    using Microsoft.SharePoint.Client;
    using System.Linq;

    [SPFieldValueType("DataConnectorMulti")]
    public class DataConnectorMultiToRawValueConverter : BaseToRawValueConverter<FieldLookupValue[]>
    {

        public DataConnectorMultiToRawValueConverter(FieldLookupValue[] value) : base(value)
        {
        }
        public override string Convert()
        {
            if (this.Value == null)
            {
                return null;
            }

            // IDs 3 and 5 with values A and B give "3;A;5;B"; a null array gives null.
            return string.Join(";", this.Value.Select(v => $"{v.LookupId};{v.LookupValue}"));
        }
    }
}
