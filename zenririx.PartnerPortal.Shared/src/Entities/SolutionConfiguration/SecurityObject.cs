/*
 * Mutable wrapper that lets a callback rewrite one group or level name.
 */
using Microsoft.SharePoint.Client.Utilities;
using Newtonsoft.Json;

namespace zenririx.PartnerPortal.Shared.Entities.SolutionConfiguration
{
    public class SecurityObject : object
    {
        public string Name { get; set; }
    }
}
