/*
 * Describes where and under what name the generated file is saved, and how a name clash is
 * handled.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument
{
    using Newtonsoft.Json;

    public class GenerateDocumentActionTargetData
    {
        [JsonProperty("TargetType")]
        public string TargetType { get; set; }

        [JsonProperty("TargetLibraryName")]
        public string TargetLibraryName { get; set; }

        [JsonProperty("TargetLibraryUrl")]
        public string TargetLibraryUrl { get; set; }

        [JsonProperty("Subfolder")]
        public string Subfolder { get; set; }

        [JsonProperty("FileName")]
        public string FileName { get; set; }

        /// <summary>
        /// True selects Overwrite and false selects Replace when saving.
        /// </summary>
        [JsonProperty("ShouldOverwrite")]
        public bool ShouldOverwrite { get; set; }
    }
}
