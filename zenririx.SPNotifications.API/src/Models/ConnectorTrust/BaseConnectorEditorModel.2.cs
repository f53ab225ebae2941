/*
 * Holds the fields shared by connector editor forms: the site, the connector's display and
 * internal names, the approval header, and optional solution identity and name.
 */
using System;

namespace zenririx.SPNotifications.API.Models.ConnectorTrust
{
    public class BaseConnectorEditorModel
    {
        public string Ticket { get; set; }
 
        public string SiteUrl { get; set; }
 
        public string ConnectorDisplayName { get; set; }
 
        public string ConnectorInternalName { get; set; }

        public string ConnectorApprovalHeader { get; set; }
 
        /// <summary>
        /// Nullable, so a model can exist with no solution bound to it.
        /// </summary>
        public Guid? SolutionId { get; set; }
 
        public string SolutionName { get; set; }
    }
}
