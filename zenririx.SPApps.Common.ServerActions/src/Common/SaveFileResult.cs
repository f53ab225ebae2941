/*
 * Holds what SaveFileToLibrary returns after a save: the saved SharePoint file, the list it went
 * to, the target folder's path relative to the library, and the conflict behavior that was
 * requested.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.SharePoint.Client;
using zenririx.CSOM.DataProviders;

namespace zenririx.SPApps.Common.ServerActions.Common
{
    #region Class
    public class SaveFileResult
    {
        private List _list;
        private Microsoft.SharePoint.Client.File _file;
        /// <summary>
        /// Built by removing the library root URL from the front of the folder's server relative
        /// URL, compared ignoring case; a root of "/sites/a/Docs" and a folder of
        /// "/sites/a/Docs/2014/Dec" give "/2014/Dec", and the root folder itself gives an empty
        /// string.
        /// </summary>
        private string _folderLibraryRelativeUrl;
        /// <summary>
        /// Repeats the requested behavior; it does not say whether a rename actually took place.
        /// </summary>
        private ESaveFileConflictResolveType _conflictBehavior;

        public SaveFileResult( ) { }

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

        public Microsoft.SharePoint.Client.File File
        {
            set
            {
                _file = value;
            }
            get
            {
                return _file;
            }
        }

        public string FolderLibraryRelativeUrl
        {
            set
            {
                _folderLibraryRelativeUrl = value;
            }
            get
            {
                return _folderLibraryRelativeUrl;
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
