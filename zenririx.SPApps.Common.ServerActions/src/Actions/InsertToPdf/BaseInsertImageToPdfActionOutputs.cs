/*
 * Result fields of the insert: the list item's ID, the file name, the URL and the server-relative
 * URL.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.InsertToPdf
{
    internal class BaseInsertImageToPdfActionOutputs
    {
        public int ItemID { get; set; }

        public string FileName { get; set; }

        public string Url { get; set; }

        public string ServerRelativeUrl { get; set; }
    }

}
