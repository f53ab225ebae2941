/*
 * Names the template file. Its path is evaluated as an expression and also supplies the output
 * file extension.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument
{
    using Newtonsoft.Json;

    public class GenerateDocumentActionTemplateData
    {
        [JsonProperty("TemplateUrlType")]
        public string TemplateUrlType { get; set; }

        [JsonProperty("TemplateRelativePath")]
        public string TemplateRelativePath { get; set; }
    }
}
