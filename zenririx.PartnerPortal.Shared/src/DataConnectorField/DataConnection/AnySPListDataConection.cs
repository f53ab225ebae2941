using zenririx.PartnerPortal.Shared.ServerUtilities.StringEnum;

namespace zenririx.PartnerPortal.Shared.DataConnectorField.DataConnection
{
    public class AnySPListDataConection : DataConnection
    {
        /// <summary>
        /// The constructor sets the type string so a new instance serializes with the correct
        /// source type.
        /// </summary>
        public AnySPListDataConection()
        {
            base.DataSourceType = global::zenririx.PartnerPortal.Shared.DataConnectorField.DataConnection.DataSourceType.SharePointListAnySite.GetStringValue();
        }
        /// <summary>
        /// Url to the site where the target connection list is located
        /// </summary>
        public string SiteUrl { get; set; }
        /// <summary>
        /// The Id of the lookup list
        /// </summary>
        public string LookupListId { get; set; }
        /// <summary>
        /// Url to the sites list where the target connection list is located
        /// </summary>
        public string LookupListUrl { get; set; }
        /// <summary>
        /// Json path to the json object property that holds display value for the selected options.
        /// </summary>
        public string DisplayField { get; set; }
    }
}
