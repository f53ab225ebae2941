/*
 * Two property-only classes for an Autodesk upload: the first holds the list item id, client
 * credentials, bucket and retention policy as strings, and the second holds the file's item, name,
 * server-relative URL and Autodesk bucket, file ID and manifest URN.
 */
using Newtonsoft.Json;

namespace zenririx.SPApps.Common.ServerActions.Actions.Autodesk.UploadFileToAutodesk
{
    class UploadFileToAutodeskExpressionsResult
    {
        public string ListItemId { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string Bucket { get; set; }
        public string RetentionPolicy { get; set; }
    }

    class UploadFileToAutodeskOutput
    {
        /// <summary>
        /// ItemID is an int, while ListItemId in the first class is a string.
        /// </summary>
        public int ItemID { get; set; }
        public string FileName { get; set; }
        public string FileServerRelativeURL { get; set; }
        public string AutodeskBucketName { get; set; }
        public string AutodeskFileID { get; set; }
        public string AutodeskFileManifestURN { get; set; }
    }
}
