namespace zenririx.SPNotifications.API.Models.ConnectorTrust
{
    /// <summary>
    /// Fields shared by the connector approval editor models. SolutionId and SolutionName are only
    /// filled for integrations tied to a solution.
    /// </summary>
    public class BaseConnectorEditorModel
    {
        public string Ticket { get; set; }
        public string SiteUrl { get; set; }
        public string ConnectorDisplayName { get; set; }
        public string ConnectorInternalName { get; set; }
        public string ConnectorApprovalHeader { get; set; }
        /// <summary>
        /// Provided when integration is connected to a solution.
        /// </summary>
        public System.Guid? SolutionId { get; set; }
        /// <summary>
        /// Provided when integration is connected to a solution.
        /// </summary>
        public string SolutionName { get; set; }
    }
}
