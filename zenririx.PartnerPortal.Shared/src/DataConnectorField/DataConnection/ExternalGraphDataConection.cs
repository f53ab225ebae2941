using zenririx.PartnerPortal.Shared.ServerUtilities.StringEnum;

namespace zenririx.PartnerPortal.Shared.DataConnectorField.DataConnection
{
    public class ExternalGraphDataConection : DataConnection
    {
        /// <summary>
        /// The constructor sets the type string so a new instance serializes with the correct
        /// source type.
        /// </summary>
        public ExternalGraphDataConection()
        {
            base.DataSourceType = global::zenririx.PartnerPortal.Shared.DataConnectorField.DataConnection.DataSourceType.ExternalGraphConnector.GetStringValue();
        }
        /// <summary>
        /// The id of the external graph connection that holds the target list of options.
        /// </summary>
        public string ConnectionId { get; set; }
        /// <summary>
        /// Json path to the json object property that holds unoque key for each options.
        /// </summary>
        public string KeyField { get; set; }
        /// <summary>
        /// Json path to the json object property that holds display value for the selected options.
        /// </summary>
        public string DisplayField { get; set; }
    }
}
