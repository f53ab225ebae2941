/*
 * Base type for walked elements; Url and Title are URL-encoded in JSON, and Url drives the list
 * lookups.
 */
using Microsoft.SharePoint.Client.Utilities;
using Newtonsoft.Json;

namespace zenririx.PartnerPortal.Shared.Entities.SolutionConfiguration
{
    public class SolutionElementConfiguration
    {
        public string Url { get; set; }
        public string Title { get; set; }
    }
}
