/*
 * Adds no members; it is the shared base type that GetSolutionAllLists returns.
 */
using Microsoft.SharePoint.Client.Utilities;
using Newtonsoft.Json;

namespace zenririx.PartnerPortal.Shared.Entities.SolutionConfiguration
{
    public class ListConfiguration : SolutionElementConfiguration
    {
    }
}
