/*
 * Groups an int ItemID and five string values: FileName, FileServerRelativeURL,
 * AutodeskBucketName, AutodeskFileID and AutodeskFileManifestURN. Each property reads and writes
 * its own private field directly, with no validation or derived values, so the properties can be
 * set in any order.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.Autodesk.UploadFileToAutodesk
{
    internal class UploadFileToAutodeskOutput
    {
        private int _ItemID;

        private string _FileName;
        private string _FileServerRelativeURL;
        private string _AutodeskBucketName;
        private string _AutodeskFileID;
        private string _AutodeskFileManifestURN;


        /// <summary>
        /// Default construction leaves ItemID at 0 and every string null, so a 0 ID cannot be told
        /// apart from one that was never assigned.
        /// </summary>
        public UploadFileToAutodeskOutput()
        {

        }

        public int ItemID
        {
            get
            {
                return _ItemID;
            }

            // Any int is accepted here, including zero or negative values.
            set
            {
                _ItemID = value;
            }
        }

        public string FileName
        {
            get
            {
                return _FileName;
            }

            set
            {
                _FileName = value;
            }
        }

        public string FileServerRelativeURL
        {
            get
            {
                return _FileServerRelativeURL;
            }

            set
            {
                _FileServerRelativeURL = value;
            }
        }

        public string AutodeskBucketName
        {
            get
            {
                return _AutodeskBucketName;
            }

            set
            {
                _AutodeskBucketName = value;
            }
        }

        public string AutodeskFileID
        {
            get
            {
                return _AutodeskFileID;
            }

            set
            {
                _AutodeskFileID = value;
            }
        }

        public string AutodeskFileManifestURN
        {
            get
            {
                return _AutodeskFileManifestURN;
            }

            set
            {
                _AutodeskFileManifestURN = value;
            }
        }
    }
}
