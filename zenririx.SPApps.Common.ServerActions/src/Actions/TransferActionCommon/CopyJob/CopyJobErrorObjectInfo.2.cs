/*
 * Deserializes a copy job's finish info JSON into CopyJobErrorObjectInfoValue and copies its
 * Message; JsonIgnore keeps Message out when this object is serialized.
 */
using Newtonsoft.Json;

namespace zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon.CopyJob
{
    public class CopyJobErrorObjectInfo
    {
        public CopyJobErrorObjectInfo(string finishInfo)
        {
            var info = JsonConvert.DeserializeObject<CopyJobErrorObjectInfoValue>(finishInfo);
            Message = info.Message;
        }

        [JsonIgnore]
        public string Message { get; set; }
    }
}
