/*
 * Holds the source-type string that every data connection carries, and maps it to the
 * DataSourceType enum with StringEnum.Parse, passing None as the default.
 */
using zenririx.PartnerPortal.Shared.ServerUtilities.StringEnum;

namespace zenririx.PartnerPortal.Shared.DataConnectorField.DataConnection
{
    public class DataConnection
    {
        public string DataSourceType { get; set; }

        public DataSourceType DataSourceTypeEnum
        {
            get
            {
                return StringEnum.Parse<DataSourceType>(DataSourceType, global::zenririx.PartnerPortal.Shared.DataConnectorField.DataConnection.DataSourceType.None);
            }
        }
    }
}
