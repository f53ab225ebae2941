namespace zenririx.SPApps.Common.ServerAPI.DTO.SM
{
    /// <summary>
    ///  The Activate Connector Model. When a tenant first installs an app e.g. Form Action, Form Data Action or Document Send Action, the module must be activated with the Salesforce connector.
    /// </summary>
    public class ActivateConnectorModel
    {
        /// <summary>
        /// The connector internal name
        /// </summary>
        public string InternalName { get; set; }
        /// <summary>
        /// The connector display name
        /// </summary>
        public string DisplayName { get; set; }
        /// <summary>
        /// The url for activation
        /// </summary>
        public string ActivateUrl { get; set; }
        /// <summary>
        /// The message shown into activation form near submit button
        /// </summary>
        public string ActivateMessage { get; set; }
        /// <summary>
        /// The text shown in activation URL link
        /// </summary>
        public string ActivateLinkText { get; set; }
        /// <summary>
        /// Is the connector activated
        /// </summary>
        public bool IsActivated { get; set; }
        /// <summary>
        /// Is the connector approved by any admin
        /// </summary>
        public bool IsApproved { get; set; }
    }
}
