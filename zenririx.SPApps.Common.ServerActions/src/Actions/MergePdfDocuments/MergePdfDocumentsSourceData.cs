using Newtonsoft.Json;

namespace zenririx.SPApps.Common.ServerActions.Actions.MergePdfDocuments
{
    /// <summary>
    /// One source of the PDF merge: a list and the ids of its items whose files are merged, both
    /// expressions. The constants are the names under which the action reads the evaluated values.
    /// </summary>
    public class MergePdfDocumentsSourceData
    {
        public const string ListUrlProperty = "ListUrl";
        public const string ListItemIdsProperty = "ListItemIds";
        public const string TargetListUrlProperty = "TargetListUrl";
        public const string TargetListUrlTypeProperty = "TargetListUrlType";
        public const string TargetFolderPathProperty = "TargetFolder";

        [JsonProperty(ListUrlProperty)]
        public string ListUrl { get; set; }

        [JsonProperty(ListItemIdsProperty)]
        public string ListItemIds { get; set; }

        /// <summary>The URL type of ListUrl (CURRENTSITE, DYNAMIC, ...), read as it is stored.</summary>
        [JsonProperty("ListUrlType")]
        public string ListUrlType { get; set; }
    }
}
