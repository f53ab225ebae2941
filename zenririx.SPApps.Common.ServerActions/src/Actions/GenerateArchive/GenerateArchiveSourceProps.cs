/*
 * JSON-bound settings for one archive source, serialized under names matching the property names.
 * ListItemIds is held as text, which the action data turns into an expression model.
 */
using Newtonsoft.Json;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateArchive
{
    public class GenerateArchiveSourceProps
    {
        [JsonProperty("ListUrl")]
        public string ListUrl { get; set; }

        [JsonProperty("ListUrlType")]
        public string ListUrlType { get; set; }

        [JsonProperty("ListName")]
        public string ListName { get; set; }

        [JsonProperty("ListItemIds")]
        public string ListItemIds { get; set; }
    }
}
