/*
 * Describes where the generated file is saved, bound from the "Target" JSON section.
 * ShouldOverwrite chooses overwrite rather than rename on a name conflict, and FileName gets the
 * template's extension appended when it lacks one.
 */
using Newtonsoft.Json;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    public class GenerateExcelActionTargetData
    {
        [JsonProperty("TargetType")]        public string TargetType       { get; set; }
        [JsonProperty("TargetLibraryName")] public string TargetLibraryName { get; set; }
        [JsonProperty("TargetLibraryUrl")]  public string TargetLibraryUrl { get; set; }
        [JsonProperty("Subfolder")]         public string Subfolder        { get; set; }
        [JsonProperty("FileName")]          public string FileName         { get; set; }
        [JsonProperty("ShouldOverwrite")]   public bool   ShouldOverwrite  { get; set; }
    }
}
