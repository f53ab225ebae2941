/*
 * Extracts the unique id of the copied object from a copy job's JSON completion text. The
 * constructor deserializes the text into CopyJobFinishedObjectInfoValue with Json.NET and keeps
 * only TargetObjectUniqueId. That property is marked JsonIgnore, so it is left out when the
 * wrapper is serialized.
 */
using Newtonsoft.Json;

namespace zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon.CopyJob
{
    public class CopyJobFinishedObjectInfo
    {
        public CopyJobFinishedObjectInfo(string finishInfo)
        {
            var copyInfo = JsonConvert.DeserializeObject<CopyJobFinishedObjectInfoValue>(finishInfo);
            TargetObjectUniqueId = copyInfo.TargetObjectUniqueId;
        }

        [JsonIgnore]
        public string TargetObjectUniqueId { get; set; }
    }

    /// <summary>
    /// Mirrors the JSON fields of a finished copy job entry, including the target site, web, list
    /// and URLs, all held as strings.
    /// </summary>
    public class CopyJobFinishedObjectInfoValue
    {
        [JsonProperty("CorrelationId")]
        public string CorrelationId { get; set; }
        [JsonProperty("Event")]
        public string Event { get; set; }
        [JsonProperty("JobId")]
        public string JobId { get; set; }
        [JsonProperty("SourceObjectFullUrl")]
        public string SourceObjectFullUrl { get; set; }
        [JsonProperty("TargetListId")]
        public string TargetListId { get; set; }
        [JsonProperty("TargetObjectSiteRelativeUrl")]
        public string TargetObjectSiteRelativeUrl { get; set; }
        [JsonProperty("TargetObjectUniqueId")]
        public string TargetObjectUniqueId { get; set; }
        [JsonProperty("TargetServerUrl")]
        public string TargetServerUrl { get; set; }
        [JsonProperty("TargetSiteId")]
        public string TargetSiteId { get; set; }
        [JsonProperty("TargetWebId")]
        public string TargetWebId { get; set; }
        [JsonProperty("Time")]
        public string Time { get; set; }
    }
}
