/*
 * Reads the error message out of a copy job's JSON status text. The constructor deserializes the
 * text into CopyJobErrorObjectInfoValue with Json.NET and keeps only its Message. Message is
 * marked JsonIgnore, so it is not written out when the wrapper is serialized.
 */
using Newtonsoft.Json;

namespace zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon.CopyJob
{
    public class CopyJobErrorObjectInfo
    {
        public CopyJobErrorObjectInfo(string finishInfo)
        {
            var copyInfo = JsonConvert.DeserializeObject<CopyJobErrorObjectInfoValue>(finishInfo);
            Message = copyInfo.Message;
        }

        [JsonIgnore]
        public string Message { get; set; }
    }

    /// <summary>
    /// Mirrors the JSON fields of a copy job error entry; every field is a string, including
    /// TotalRetryCount.
    /// </summary>
    public class CopyJobErrorObjectInfoValue
    {

        [JsonProperty("JobId")]
        public string JobId { get; set; }
        [JsonProperty("Time")]
        public string Time { get; set; }

        [JsonProperty("TotalRetryCount")]
        public string TotalRetryCount { get; set; }
        [JsonProperty("MigrationType")]
        public string MigrationType { get; set; }
        [JsonProperty("MigrationDirection")]
        public string MigrationDirection { get; set; }
        [JsonProperty("ObjectType")]
        public string ObjectType { get; set; }
        [JsonProperty("Url")]
        public string Url { get; set; }
        [JsonProperty("Id")]
        public string Id { get; set; }
        [JsonProperty("SourceListItemIntId")]
        public string SourceListItemIntId { get; set; }
        [JsonProperty("ErrorCode")]
        public string ErrorCode { get; set; }
        [JsonProperty("Message")]
        public string Message { get; set; }
        [JsonProperty("CorrelationId")]
        public string CorrelationId { get; set; }

    }
}
