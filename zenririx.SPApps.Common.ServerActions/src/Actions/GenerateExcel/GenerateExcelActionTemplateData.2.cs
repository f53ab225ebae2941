/*
 * Locates the Excel template. The extension of the evaluated TemplateRelativePath is appended to
 * any target file name that lacks it.
 */
using Newtonsoft.Json;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    public class GenerateExcelActionTemplateData
    {
        [JsonProperty("TemplateUrlType")]       public string TemplateUrlType       { get; set; }
        [JsonProperty("TemplateRelativePath")]  public string TemplateRelativePath  { get; set; }
    }
}
