/*
 * Carries the details of the uploaded merged file that ListUploadFileOutput passes to SetOutput.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.MergePdfDocuments
{
    internal class MergePdfDocumentsActionOutputs
    {
        private int itemID;
        private string fileName;
        /// <summary>
        /// Absolute URL: the host of the current web combined with the server-relative URL.
        /// </summary>
        private string url;
        private string serverRelativeUrl;
        /// <summary>
        /// Path below the library root, built from the folder path and file name with the leading
        /// character removed.
        /// </summary>
        private string libraryRelativeUrl;

        public MergePdfDocumentsActionOutputs() { }

        public int ItemID
        {
            get => this.itemID;
            set => this.itemID = value;
        }
        public string FileName
        {
            get => this.fileName;
            set => this.fileName = value;
        }

        public string Url
        {
            get => this.url;
            set => this.url = value;
        }

        public string ServerRelativeUrl
        {
            get => this.serverRelativeUrl;
            set => this.serverRelativeUrl = value;
        }

        public string LibraryRelativeUrl
        {
            get => this.libraryRelativeUrl;
            set => this.libraryRelativeUrl = value;
        }
    }
}
