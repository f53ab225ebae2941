/*
 * A navigation node whose Links hold child nodes of the same type to any depth; the solution walk
 * visits each node and then its children. Links is created empty on first read, so it never
 * returns null.
 */
using Microsoft.SharePoint.Client.Utilities;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace zenririx.PartnerPortal.Shared.Entities.SolutionConfiguration
{
    public class NavigationLinkConfiguration : SolutionElementConfiguration
    {
        private List<NavigationLinkConfiguration> _links;
        public int Id { get; set; }
        public List<NavigationLinkConfiguration> Links
        {
            get
            {
                if (_links == null)
                {
                    _links = new List<NavigationLinkConfiguration>();
                }
                return _links;
            }
            set
            {
                _links = value;
            }
        }
    }
}
