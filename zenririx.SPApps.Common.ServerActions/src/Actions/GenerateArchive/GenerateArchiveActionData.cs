/*
 * Settings deserialized from JSON for the archive action: where to save the archive, under what
 * name, how to handle a name clash, and which list items to include.
 */
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.Actions.ListCommon;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateArchive
{
    public partial class GenerateArchiveActionData : LoadListActionData
    {
        [JsonProperty]
        public string ArchiveFileName { get; set; }

        [JsonProperty]
        public string TargetListUrl { get; set; }

        [JsonProperty]
        public string TargetListUrlType { get; set; }

        [JsonProperty]
        public string ReloadAfterExecution { get; set; }

        [JsonProperty]
        public string TargetFolder { get; set; }

        /// <summary>
        /// Stored as an integer and cast to ESaveFileConflictResolveType when the action runs.
        /// </summary>
        [JsonProperty]
        public int NameConflictBehavior { get; set; }

        /// <summary>
        /// Starts as an empty list, but deserialization can still set it to null. The action treats
        /// null the same as empty.
        /// </summary>
        [JsonProperty]
        public List<GenerateArchiveSourceProps> Sources { get; set; } = new List<GenerateArchiveSourceProps>();
    }
}
