/*
 * Holds a packaging flag and the approved agent list. The list is created empty on first read, so
 * it never returns null, and its entries are not URL-encoded during serialization.
 */
using Microsoft.SharePoint.Client.Utilities;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace zenririx.PartnerPortal.Shared.Entities.SolutionConfiguration
{
    public class AIModel
    {
        private List<string> _approvedAgents;

        public bool PackageSiteAgents { get; set; }
        public List<string> ApprovedAgents
        {
            get
            {
                if (_approvedAgents == null)
                {
                    _approvedAgents = new List<string>();
                }
                return _approvedAgents;
            }
            set
            {
                _approvedAgents = value;
            }
        }
    }
}
