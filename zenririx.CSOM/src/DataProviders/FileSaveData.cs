/*
 * Carries the inputs for saving a file as one object: the target SharePoint folder, the file name,
 * the content as either a stream or a byte array, and the ShouldOverride flag. Each is a plain
 * get/set over a backing field, and nothing here checks that any content is present.
 */
using Microsoft.SharePoint.Client;
using System.IO;

namespace zenririx.CSOM.DataProviders
{
    public partial class FileSaveData
    {
        /// <summary>
        /// SharePoint client folder
        /// </summary>
        Folder folder;
        public Folder Folder { get => folder; set => folder = value; }

        string fileName;
        public string FileName { get => fileName; set => fileName = value; }

        Stream fileStream;
        public Stream FileStream { get => fileStream; set => fileStream = value; }

        byte[] fileBytes;
        public byte[] FileBytes { get => fileBytes; set => fileBytes = value; }

        bool shouldOverride;
        public bool ShouldOverride { get => shouldOverride; set => shouldOverride = value; }
    }
}
