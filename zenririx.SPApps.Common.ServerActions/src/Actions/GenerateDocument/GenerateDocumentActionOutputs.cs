/*
 * Holds the values reported as outputs after the file is saved: item id, name and three URL forms.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument
{
    internal class GenerateDocumentActionOutputs
    {
        public int ItemID { get; set; }
        public string FileName { get; set; }
        public string Url { get; set; }
        public string ServerRelativeUrl { get; set; }
        public string LibraryRelativeUrl { get; set; }
    }
}
