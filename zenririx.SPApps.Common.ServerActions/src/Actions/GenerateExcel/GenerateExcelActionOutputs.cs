/*
 * Carries the saved file's item ID, name and URLs that GenerateExcelAction publishes for later
 * actions through SetOutput.
 */
using Newtonsoft.Json;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    internal class GenerateExcelActionOutputs
    {
        public int ItemID { get; set; }
        public string FileName { get; set; }
        public string Url { get; set; }
        public string ServerRelativeUrl { get; set; }
        public string LibraryRelativeUrl { get; set; }
    }
}
