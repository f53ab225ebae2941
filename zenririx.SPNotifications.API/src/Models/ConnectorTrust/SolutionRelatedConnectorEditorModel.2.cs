/*
 * Adds to the shared editor fields the approved-site data, a site to add or remove, an action
 * string and a saved flag.
 */
namespace zenririx.SPNotifications.API.Models.ConnectorTrust
{
    public class SolutionRelatedConnectorEditorModel : BaseConnectorEditorModel
    {
        public string[] ApprovedSitesData { get; set; }

        public string NewSiteToApprove { get; set; }

        public string SiteToRemove { get; set; }

        public string ActionType { get; set; }

        public bool Saved { get; set; }
    }
}
