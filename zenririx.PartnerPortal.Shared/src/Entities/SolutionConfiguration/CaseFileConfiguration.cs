using Microsoft.SharePoint.Client.Utilities;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace zenririx.PartnerPortal.Shared.Entities.SolutionConfiguration
{
    /// <summary>
    /// A case file list whose SubItems are walked too; SubItems has no lazy getter, so a null here
    /// is skipped by the walk.
    /// </summary>
    public class CaseFileConfiguration : ListConfiguration
    {
        public List<SubItemConfinguration> SubItems { get; set; }
    }
}
