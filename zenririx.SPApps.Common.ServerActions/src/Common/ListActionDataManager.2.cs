using Microsoft.SharePoint.Client;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.Connectors.ConnectorHelpers;
using zenririx.SPApps.Common.ServerAPI;
using zenririx.SPApps.Common.ServerUtilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Text.RegularExpressions;

namespace zenririx.SPApps.Common.ServerActions.Common
{
    #region Class
    /// <summary>
    /// Wraps the list, folder and file data providers around one ClientContext, so every operation
    /// here queues and executes on that same context.
    /// </summary>
    public class ListActionDataManager
    {
        #region Private Members

        private readonly ClientContext _context;
        private readonly ListDataProvider _listDataProvider;
        private readonly FolderDataProvider _folderDataProvider;
        private readonly FileDataProvider _fileDataProvider;
        #endregion

        /// <summary>
        /// Splits comma-separated ids and drops the whitespace around each comma, so "5 , 7"
        /// becomes ["5", "7"].
        /// </summary>
        public Regex splitListItemIdsRegex = new Regex(@"\s*,\s*");
        #region Public Methods
        /// <summary>
        /// Manager Constructor.
        /// </summary>
        /// <param name="context">SharePoint Client Context.</param>
        public ListActionDataManager( ClientContext context )
        {
            _context = context;
            _listDataProvider = new ListDataProvider(context);
            _folderDataProvider = new FolderDataProvider(context);
            _fileDataProvider = new FileDataProvider(context);
        }
        #endregion
        
        /// <summary>
        /// Gets the list's SharePoint ClientContext.
        /// </summary>
        /// <returns></returns>
        private ClientContext GetContext()
        {
            return this._context;
        }
        
        /// <summary>
        /// Gets the DataProvider for the requested document library.
        /// </summary>
        protected ListDataProvider ListDataProvider => _listDataProvider;

        /// <summary>
        /// Gets the DataProvider for the requested document library folders.
        /// </summary>
        protected FolderDataProvider FolderDataProvider => _folderDataProvider;

        /// <summary>
        /// Gets the DataProvider for the requested document library files.
        /// </summary>
        protected FileDataProvider FileProvider => _fileDataProvider;

        /// <summary>
        /// Loads the requested list with the given properties.
        /// </summary>
        /// <param name="listUrl">The URL to the SharePoint document library.</param>
        /// <param name="loadListProps">The property collection to load when the library is fetched.</param>
        /// <returns>Returns the SharePoint List object.</returns>
        /// <exception cref="Exception">Thrown in case of error.</exception>
        public async Task<List> LoadListAsync(string listUrl, string listUrlType, Expression<Func<List, object>>[] loadListProps, bool allowCrossSite = false)
        {
            try
            {
                // Unknown or unparsable type strings fall back to ListUrlType.NONE, which is never
                // rejected by the cross-site check below.
                var listUrlType2 = StringEnum.Parse(listUrlType, ListUrlType.NONE);
                if (!allowCrossSite)
                {
                    // Without allowCrossSite, only same-site list URLs are accepted; DYNAMIC and
                    // ANY_SITE_URL_TYPE fail before any server call is made.
                    if (listUrlType2 == ListUrlType.DYNAMIC || listUrlType2 == ListUrlType.ANY_SITE_URL_TYPE)
                    {
                        throw new Exception("Dynamic or cross site lists are not supported here");
                    }
                }

                List list = ListDataProvider.GetByUrl(listUrl);
                // Only the requested properties are loaded; reading any other List property
                // afterwards needs another Load and ExecuteQuery.
                GetContext().Load(list, loadListProps);
                await GetContext().ExecuteQueryRetryAsync();
                return list;
            }
            catch (Exception ex)
            {
                // Every failure, including the cross-site rejection above, is rewrapped with the
                // list URL; the original exception type and stack trace are not kept.
                throw new Exception($"Error while trying to load the requested list '{listUrl}' - {ex.Message}");
            }
        }

        #region String List Item Ids

        /// <summary>
        /// Accepts exactly one id given as an int, a one-element sequence, or a string with no
        /// commas. "12" gives 12, while "12,13" or a two-element array stays unsplit and fails to
        /// parse.
        /// </summary>
        public int ParseItemId(object listItemId)
        {
            try
            {
                if (listItemId == null)
                {
                    throw new Exception($"The value cannot be parsed to an item id ( must be single ).");
                }

                // A sequence of any length other than one is left as is, so its ToString() fails
                // the int parse below.
                if (listItemId is IEnumerable<object>)
                {
                    var array = (listItemId as IEnumerable<object>).ToArray();
                    if (array.Length == 1)
                    {
                        listItemId = array[0].ToString();
                    }
                }
                else if (listItemId is string)
                {
                    var ids = listItemId as string;
                    var array = splitListItemIdsRegex.Split(ids);
                    if (array.Length == 1)
                    {
                        listItemId = array[0];
                    }
                }

                int parsedItemId;
                // Whitespace around a single id is tolerated by int.TryParse, so " 42 " gives 42.
                if (int.TryParse(listItemId.ToString(), out parsedItemId))
                {
                    listItemId = parsedItemId;
                }
                else
                {
                    throw new Exception($"The value cannot be parsed to an item id ( must be single ).");
                }
            }
            catch(Exception ex)
            {
                throw new Exception($"Failed to parse item id - {ex.Message}");
            }

            return (int) listItemId;
        }

        #endregion

        #region Folders Managment

        /// <summary>
        /// Ensures the existence of the folder structure, if any of the parent folders do not exists, a new folder will be created until reaching the requested folder.
        /// </summary>
        /// <param name="list">The related Document Library object.</param>
        /// <param name="folderPath">The target folder path. 
        ///                          <para>Client Side URL: http://www.contoso.com/sites/companyportal/<u>Account Locator/2014/December</u>.</para>
        ///                          <para>Server Relative URL: /sites/companyportal/<u>Account Locator/2014/December</u>.</para>
        ///                          <para>Client Side URL for LIST: http://www.contoso.com/sites/companyportal/Documents<u>/2014/December</u>.</para>
        ///                          <para>Server Relative URL for LIST: /sites/companyportal/Documents<u>/2014/December</u>.</para>
        /// </param>
        /// <returns>Returns the ensured created folder.</returns>
        /// <exception cref="Exception">Thrown in case of an error.</exception>
        public FolderEnsureResult EnsureFolder(List list, string folderPath)
        {
            try
            {
                // "/" stands for the library root, so it is sent as an empty path and no subfolder
                // is created.
                var queryFolderPath = folderPath == "/" ? string.Empty : folderPath;

                // Folders are resolved under the list's RootFolder, so list.RootFolder must belong
                // to the same context as the providers.
                return FolderDataProvider.EnsureFolderPath(list.RootFolder, queryFolderPath);
            }
            catch (Exception ex)
            {
                throw new Exception($"Error while trying to ensure the requested folder path - {ex.Message}");
            }
        }

        #endregion

        #region Files Managment
        /// <summary>
        /// Saves a file to a document library.
        /// </summary>
        /// <param name="saveData">SaveFileData containing the File's binaries and target folder properties.</param>
        /// <returns>Returns the save file result.</returns>
        /// <exception cref="Exception">Thrown in case of an error.</exception>
        public SaveFileResult SaveFileToLibrary(SaveFileData saveData)
        {
            // Ensures the target folder first, because both the uniqueness check and the save need
            // its server-relative URL and Folder object.
            var list = saveData.List;
            var targetFolder = EnsureFolder(list, saveData.FolderPath);
            var serverRelTargetUrl = targetFolder.ServerRelativeUrl;
            var uniqiueFileName = saveData.FileName;
            var folder = targetFolder.Folder;

            // Only Rename gets a name that does not clash; Override replaces an existing file, and
            // any other value keeps the given name as is.
            if (saveData.ConflictBehavior == ESaveFileConflictResolveType.Rename)
            {
                uniqiueFileName = FileProvider.EnsureUniqueFileName(list, serverRelTargetUrl, saveData.FileName);
            }

            FileSaveData fileSaveData = new FileSaveData()
            {
                FileStream = saveData.FileStream != null ? saveData.FileStream : null,
                FileBytes = saveData.FileBytes != null ? saveData.FileBytes : null,
                FileName = uniqiueFileName,
                ShouldOverride = saveData.ConflictBehavior == ESaveFileConflictResolveType.Override,
                Folder = folder
            };

            File file = FileProvider.SaveFile(fileSaveData);
            string packageJobProcessedFileLibraryUrl = targetFolder.ServerRelativeUrl;

            var listServerRelativeUrl = list.RootFolder.ServerRelativeUrl;
            string packageJobProcessedFileLibraryRelativeUrl = string.Empty;

            // The comparison ignores case, since SharePoint URLs are case-insensitive. For
            // example, with the root "/sites/a/Docs" and the folder "/sites/a/docs/2014", the
            // relative part is "/2014".
            if (packageJobProcessedFileLibraryUrl.ToLower().IndexOf(listServerRelativeUrl.ToLower()) == 0)
            {
                // If the folder is not under the list root, the relative URL stays empty.
                packageJobProcessedFileLibraryRelativeUrl = packageJobProcessedFileLibraryUrl.Substring(listServerRelativeUrl.Length);
            }

            return new SaveFileResult()
            {
                File = file,
                List = list,
                FolderLibraryRelativeUrl = packageJobProcessedFileLibraryRelativeUrl,
                ConflictBehavior = saveData.ConflictBehavior
            };
        }
        #endregion
    }

    #endregion
}
