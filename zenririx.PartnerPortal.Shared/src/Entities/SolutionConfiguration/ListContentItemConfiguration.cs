/*
 * Adds no members; its Url is what IncludeListContent matches against.
 */
using Microsoft.SharePoint.Client.Utilities;
using Newtonsoft.Json;

namespace zenririx.PartnerPortal.Shared.Entities.SolutionConfiguration
{
    public class ListContentItemConfiguration : SolutionElementConfiguration
    {
    }
}
