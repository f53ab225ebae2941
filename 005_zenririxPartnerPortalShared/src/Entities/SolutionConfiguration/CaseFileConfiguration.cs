using Microsoft.SharePoint.Client.Utilities;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace zenririx.PartnerPortal.Shared.Entities.SolutionConfiguration
{
    /// <summary>
    /// A case file list whose SubItems are walked too; SubItems has no lazy getter, so null here
    /// breaks the walk.
    /// </summary>
    public class CaseFileConfiguration : ListConfiguration
    {
        /// <summary>
        /// Must be non-null when SolutionConfiguration walks elements, or ForEach throws.
        /// </summary>
        public List<SubItemConfinguration> SubItems { get; set; }
    }
}
