/*
 * Each member carries a StringValue text; None and SharePointListAnySite are the two whose text
 * differs from the member name.
 */
using zenririx.PartnerPortal.Shared.ServerUtilities.StringEnum;

namespace zenririx.PartnerPortal.Shared.DataConnectorField.DataConnection
{
    public enum DataSourceType
    {
        [StringValue("")]
        None=0,
        [StringValue("SharePointList")]
        SharePointListAnySite,
        [StringValue("DataConnector")]
        DataConnector,
        [StringValue("ExternalGraphConnector")]
        ExternalGraphConnector
        
    }
}
