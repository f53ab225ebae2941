/*
 * Writes one lookup value as its ID and its value separated by a semicolon, or null when there is
 * no value.
 */
namespace zenririx.CSOM.Normalizers.ToRaw
{
    using Microsoft.SharePoint.Client;

    [SPFieldValueType("DataConnector")]
    public class DataConnectorToRawValueConverter : BaseToRawValueConverter<FieldLookupValue>
    {
        public DataConnectorToRawValueConverter(FieldLookupValue value) : base(value)
        {
        }

        public override string Convert()
        {
            if (this.Value == null)
            {
                return null;
            }

            // ID 4 with value Oslo gives "4;Oslo".
            return $"{Value.LookupId};{Value.LookupValue}";
        }
    }
}
