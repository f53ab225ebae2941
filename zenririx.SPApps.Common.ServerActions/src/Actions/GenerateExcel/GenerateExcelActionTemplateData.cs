/*
 * Holds the Excel action's template settings, read from the JSON keys TemplateUrlType and
 * TemplateRelativePath.
 */
using Newtonsoft.Json;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    public class GenerateExcelActionTemplateData
    {
        #region JSON Properties
        [JsonProperty("TemplateUrlType")]
        public string TemplateUrlType { get; set; }

        [JsonProperty("TemplateRelativePath")]
        public string TemplateRelativePath { get; set; }
        #endregion
    }
}
