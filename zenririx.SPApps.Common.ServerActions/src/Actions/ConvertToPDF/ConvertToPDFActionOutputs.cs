/*
 * Plain holder for the values the convert-to-PDF action sets as output after saving: the new
 * item's id, file name, absolute URL, server-relative URL and library-relative path.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.ConvertToPDF
{
    class ConvertToPDFActionOutputs
    {
        public ConvertToPDFActionOutputs()
        {
            
        }

        public int ItemID { get; set; }
        public string FileName { get; set; }
        public string Url { get; set; }
        public string ServerRelativeUrl { get; set; }
        public string LibraryRelativeUrl { get; set; }
    }
}
