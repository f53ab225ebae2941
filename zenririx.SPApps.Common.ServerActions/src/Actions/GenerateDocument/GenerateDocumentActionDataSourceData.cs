/*
 * Describes where the document's data comes from. Every field is a string taken as JSON by name,
 * and all except DataSourceType are registered as expressions by GenerateDocumentActionData.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument
{
    using Newtonsoft.Json;

    public class GenerateDocumentActionDataSourceData
    {
        [JsonProperty("DataSourceType")]
        public string DataSourceType { get; set; }
        [JsonProperty("ItemID")]
        public string ItemID { get; set; }
        [JsonProperty("ListName")]
        public string ListName { get; set; }
        [JsonProperty("Query")]
        public string Query { get; set; }
        [JsonProperty("View")]
        public string View { get; set; }
        [JsonProperty("ListUrl")]
        public string ListUrl { get; set; }
    }
}
