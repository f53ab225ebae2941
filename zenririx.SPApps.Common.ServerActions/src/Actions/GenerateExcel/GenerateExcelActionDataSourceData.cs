/*
 * Describes where the spreadsheet data comes from, bound from the action's "Data" JSON section.
 * Every field except DataSourceType is registered as an expression in GenerateExcelActionData, so
 * those values may be evaluated before use.
 */
using Newtonsoft.Json;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    public class GenerateExcelActionDataSourceData
    {
        [JsonProperty("DataSourceType")]    public string DataSourceType { get; set; }
        [JsonProperty("ItemID")]            public string ItemID         { get; set; }
        [JsonProperty("ListName")]          public string ListName       { get; set; }
        [JsonProperty("Query")]             public string Query          { get; set; }
        [JsonProperty("View")]              public string View           { get; set; }
        [JsonProperty("ListUrl")]           public string ListUrl        { get; set; }
    }
}
