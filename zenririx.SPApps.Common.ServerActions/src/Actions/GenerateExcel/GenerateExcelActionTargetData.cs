using Newtonsoft.Json;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    /// <summary>
    /// Settings for where a generated Excel file is written. Properties bind to fixed JSON keys, so
    /// changing a key string stops stored settings from loading.
    /// </summary>
    public class GenerateExcelActionTargetData
    {
        #region JSON Properties
        /// <summary>
        ///With this option you can specify any SharePoint list, or you can specify the connected list that you defined in Action Inputs
        /// </summary>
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

        [JsonProperty("ShouldOverwrite")]
        public bool ShouldOverwrite { get; set; }
        #endregion
    }
}
