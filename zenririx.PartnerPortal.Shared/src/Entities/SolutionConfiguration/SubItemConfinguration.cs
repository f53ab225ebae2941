/*
 * A case file's sub list or library, visited right after its parent; only its inherited Title and
 * Url get URL-encoded.
 */
using Microsoft.SharePoint.Client.Utilities;
using Newtonsoft.Json;

namespace zenririx.PartnerPortal.Shared.Entities.SolutionConfiguration
{
    public class SubItemConfinguration : ListConfiguration
    {
        public bool IsLib { get; set; }
        public string LookupFieldInternalName { get; set; }
        public string FolderNameFormat { get; set; }
    }
}
