/*
 * Adds no members; these are the Pages entries, walked after lists and libraries.
 */
using Microsoft.SharePoint.Client.Utilities;
using Newtonsoft.Json;

namespace zenririx.PartnerPortal.Shared.Entities.SolutionConfiguration
{
    public class PageConfiguration : SolutionElementConfiguration
    {
    }
}
