/*
 * Carries the inputs that ListActionDataManager.SaveFileToLibrary reads when it writes a file to a
 * document library: the target list, the folder path inside it, the file name, the content as a
 * stream or a byte array, and how to handle a name clash. SaveFileToLibrary ensures the folder
 * first, then picks the file name and override flag from ConflictBehavior.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.SharePoint.Client;
using zenririx.CSOM.DataProviders;

namespace zenririx.SPApps.Common.ServerActions.Common
{
    #region Class
    public class SaveFileData
    {
        private List _list;
        /// <summary>
        /// A value of "/" is turned into an empty path by EnsureFolder, which means the library
        /// root folder; any missing folders along other paths are created under the list's root
        /// folder.
        /// </summary>
        private string _folderPath;
        private string _fileName;
        /// <summary>
        /// FileStream and FileBytes are both copied as they are onto the FileSaveData that
        /// SaveFileToLibrary builds; callers supply content through either one.
        /// </summary>
        private Stream _fileStream;
        private byte[] _fileBytes;
        /// <summary>
        /// Rename makes SaveFileToLibrary ask for a unique name in the target folder; Override sets
        /// ShouldOverride; any other value keeps FileName and leaves ShouldOverride false.
        /// </summary>
        private ESaveFileConflictResolveType _conflictBehavior;

        public SaveFileData() { }

        public List List
        {
            set
            {
                _list = value;
            }
            get
            {
                return _list;
            }
        }

        public string FolderPath
        {
            set
            {
                _folderPath = value;
            }
            get
            {
                return _folderPath;
            }
        }

        public string FileName
        {
            set
            {
                _fileName = value;
            }
            get
            {
                return _fileName;
            }
        }

        public Stream FileStream
        {
            set
            {
                _fileStream = value;
            }
            get
            {
                return _fileStream;
            }
        }

        public byte[] FileBytes
        {
            set
            {
                _fileBytes = value;
            }
            get
            {
                return _fileBytes;
            }
        }

        public ESaveFileConflictResolveType ConflictBehavior
        {
            set
            {
                _conflictBehavior = value;
            }
            get
            {
                return _conflictBehavior;
            }
        }
    }
    #endregion
}
