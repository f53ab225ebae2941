/*
 * Wraps one CSOM ClientContext together with list, folder and file providers built on it, and
 * offers list loading, list-URL checks, item-ID parsing and saving files into document libraries.
 * SaveFileToLibrary is the main path. It ensures the target folder through EnsureFolder,
 * optionally picks a unique file name, saves through FileDataProvider and then works out the
 * folder's URL relative to the library root. The URL helpers are static and work on strings only,
 * while the instance methods go through the shared context. SaveFileData carries the input of a
 * save and SaveFileResult its output.
 */
using Microsoft.SharePoint.Client;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerUtilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using File = Microsoft.SharePoint.Client.File;

namespace zenririx.SPApps.Common.ServerActions.Common
{
    public partial class ListActionDataManager
    {
        /// <summary>
        /// Shared by all three providers below and by LoadListAsync, so every load made through
        /// this manager goes through the same context.
        /// </summary>
        private readonly ClientContext context;
        private readonly ListDataProvider listDataProvider;
        private readonly FolderDataProvider folderDataProvider;
        private readonly FileDataProvider fileProvider;
        /// <summary>
        /// Separators for multi-value ID strings. ';#' is listed first so that a lookup value like
        /// '5;#Title' is split on the whole pair rather than leaving a stray '#'.
        /// </summary>
        public Regex splitListItemIdsRegex = new Regex(@";#|,|;");
        public ListActionDataManager(ClientContext context)
        {
            this.context = context;
            listDataProvider = new ListDataProvider(context);
            folderDataProvider = new FolderDataProvider(context);
            fileProvider = new FileDataProvider(context);
        }
        private ClientContext GetContext()
        {
            return context;
        }
        protected ListDataProvider ListDataProvider
        {
            get { return listDataProvider; }
        }

        protected FolderDataProvider FolderDataProvider
        {
            get { return folderDataProvider; }
        }

        protected FileDataProvider FileProvider
        {
            get { return fileProvider; }
        }

        /// <summary>
        /// Loads a list object identified by its URL. This object will not contain any additional information
        /// : such as content types, fields, views, rootFolder etc. Only the standard properties which
        /// come with the list object.
        /// </summary>
        /// <param name="listUrl">The list URL</param>
        /// <param name="listUrlType">list URL type to perform loading according to its value(or site URL only)</param>
        /// <param name="allowCrossSite">enable override loading list from another site</param>
        public async Task<List> LoadListAsync(string listUrl, string listUrlType, Expression<Func<List, object>>[] loadListProps, bool allowCrossSite = false)
        {
            try
            {
                // The URL-type check below applies only when allowCrossSite is false. With it
                // true, every URL type, including DYNAMIC and ANY_SITE_URL_TYPE, reaches GetByUrl.
                var urlType = StringEnum.Parse(listUrlType, ListUrlType.NONE);
                if (!allowCrossSite)
                {
                    if (urlType == ListUrlType.DYNAMIC || urlType == ListUrlType.ANY_SITE_URL_TYPE)
                    { throw new Exception("Operation is not available for DYNAMIC and ANY_SITE_URL_TYPE URL Types"); }
                }
                // GetByUrl and Load only queue work, and the list's properties are filled once
                // ExecuteQueryRetryAsync completes, so the return has to follow the await.
                List list = this.ListDataProvider.GetByUrl(listUrl);
                this.GetContext().Load(list, loadListProps);
                await this.GetContext().ExecuteQueryRetryAsync();
                return list;
            }
            catch (Exception ex)
            {
                // Every failure, including the URL-type rejection above, is rethrown with the list
                // URL in the message and the original exception as inner exception.
                throw new Exception("Error Loading List(" + listUrl + ")", ex);
            }
        }

        /// <summary>
        /// Decodes list URL, replaces encoded url characters(i.e %24 with $)
        /// </summary>
        public static string DecodeListUrl(string listUrl)
        {
            // Null and empty input are returned unchanged. Otherwise surrounding spaces are
            // trimmed before unescaping, e.g. ' Lists/My%20List ' becomes 'Lists/My List'.
            if (!string.IsNullOrEmpty(listUrl))
            {
                return Uri.UnescapeDataString(listUrl.Trim());
            }
            return listUrl;
        }

        /// <summary>
        /// Evaluate if list URL belong to the current site or a sub site.
        /// The Absolute or relative URL should be from current web apllication
        /// </summary>
        public static bool IsListUrlFromCurrentSite(string listUrl, string webUrl)
        {
            // listUrl must not be null and webUrl must be an absolute URL, or Trim or the Uri
            // constructor throws.
            listUrl = listUrl.Trim();
            Uri ctx = new Uri(webUrl);
            // parse absolute urls
            bool isAbsolute = false;
            if (listUrl.StartsWith(Uri.UriSchemeHttp + Uri.SchemeDelimiter, StringComparison.OrdinalIgnoreCase) ||
     listUrl.StartsWith(Uri.UriSchemeHttps + Uri.SchemeDelimiter, StringComparison.OrdinalIgnoreCase))
            {
                // Adding 3 skips the '://' delimiter, so index points at the first host character.
                int index = listUrl.IndexOf(Uri.SchemeDelimiter, StringComparison.Ordinal) + 3;
                int nextSlashIndex = listUrl.IndexOf('/', index);
                string absHost = nextSlashIndex < 0 ? listUrl.Substring(index) : listUrl.Substring(index, nextSlashIndex - index);
                // The port is dropped before comparing, so 'host:443' matches a web on 'host'. A
                // different host returns false at once.
                var listUrlHost = absHost.Split(':')[0];
                string curHost = ctx.Host;
                if (!string.Equals(listUrlHost, curHost, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                listUrl = nextSlashIndex < 0 ? string.Empty : listUrl.Substring(nextSlashIndex);
                isAbsolute = true;
            }

            string req = listUrl.Trim('/');
            // The web path is unescaped but listUrl is compared as given, so a '%20' in listUrl
            // will not match a space in the web path.
            string curUrlPath = Uri.UnescapeDataString(ctx.AbsolutePath).Trim('/');

            string reqUrlPath = string.Empty;
            // A root web (empty path) takes the whole request path. Otherwise the request must
            // start with the web path plus '/': web 'sites/a' and 'sites/a/Lists/Tasks' leave
            // 'Lists/Tasks', while 'sites/ab/X' gives null.
            if (curUrlPath.Length == 0)
            {
                reqUrlPath = req;
            }
            else if (req.StartsWith(curUrlPath + "/", StringComparison.OrdinalIgnoreCase))
            {
                reqUrlPath = req.Substring(curUrlPath.Length + 1);
            }
            else
            {
                reqUrlPath = null;
            }
            // First try is the path left after removing the web prefix.
            if (reqUrlPath != null && isListUrlFromCurrentSite(reqUrlPath))
            {
                return true;
            }
            //Check for validity of absolute urls(may be absolute URL to other host or site)
            return !isAbsolute && isListUrlFromCurrentSite(req);
        }

        /// <summary>
        /// Accepts exactly one segment ('Docs') or 'lists' plus one segment ('Lists/Tasks'),
        /// case-insensitively. An empty segment, as from '' or 'Lists//Tasks', fails, and so do
        /// deeper paths such as 'sub/Lists/Tasks'.
        /// </summary>
        private static bool isListUrlFromCurrentSite(string reqUrlPath)
        {
            var pathParts = reqUrlPath.Split('/');
            if (pathParts.Any(string.IsNullOrEmpty))
            {
                return false;
            }
            // if the path is a list path or web/list
            return pathParts.Length == 1 ||
                   (pathParts.Length == 2 && string.Equals(pathParts[0], "lists", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        ///Convert value(string or integer or an a array with a single item), throws an error if vaue is not valid integer, to integer.
        /// </summary>
        public int ParseItemId(object listItemId)
        {
            try
            {
                //Handle Single value lookup fields
                if (listItemId != null)
                {
                    // A single-element sequence yields its only element as text. With any other
                    // count the sequence itself is left for the parse below.
                    if (listItemId is IEnumerable<object>)
                    {
                        object[] values = (listItemId as IEnumerable<object>).ToArray();
                        if (values.Length == 1)
                        {
                            listItemId = values[0].ToString();
                        }
                    }
                    else if (listItemId is string)
                    {
                        string value = listItemId as string;
                        string[] values = this.splitListItemIdsRegex.Split(value);
                        // A string keeps its first part when there is only one part or when the
                        // first separator is ';#'. So '7' gives '7' and '5;#Title' gives '5',
                        // while '5,6' stays whole and fails to parse.
                        if (values.Length == 1 || value.IndexOf(";#", StringComparison.Ordinal) == values[0].Length)
                        {
                            listItemId = values[0];
                        }
                    }

                    int ID = 0;
                    // Non-string values such as a long go through ToString, so 42L parses to 42,
                    // and a value outside the int range fails.
                    if (int.TryParse(listItemId.ToString(), out ID))
                    {
                        listItemId = ID;
                    }
                    else
                    {
                        throw new Exception("Invalid List Item ID Format");
                    }
                }
                else
                {
                    throw new Exception("Invalid List Item ID Format");
                }
                return (int)listItemId;
            }
            catch (Exception ex)
            {
                // All failures, including the two format errors above, reach callers as a new
                // Exception that carries only the inner message text.
                throw new Exception("Error Parsing URL to one value : " + ex.Message);
            }
        }

        /// <summary>
        /// Ensures that the specifed folder path in the supplied list exsits.
        /// </summary>
        public FolderEnsureResult EnsureFolder(List list, string folderPath)
        {
            try
            {
                // '/' is passed to the provider as an empty path. Any other value, including null,
                // is handed over unchanged.
                string path = folderPath == "/" ? string.Empty : folderPath;
                return this.FolderDataProvider.EnsureFolderPath(list.RootFolder, path);
            }
            catch (Exception ex)
            {
                throw new Exception("Error Ensuring Folder : " + ex.Message);
            }

        }

        public bool IsFileInFolder(List list, string folderPath, string fileName)
        {
            // Empty segments are dropped, so '/A//B/' and 'A/B' give the same path, and a null
            // folderPath puts the file directly under the root folder.
            var allPath = (folderPath ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Concat(new[] { fileName });
            // EnsureProperty loads ServerRelativeUrl if it is not loaded yet. For example, root
            // '/sites/a/Docs', folder 'A/B' and file 'f.txt' give '/sites/a/Docs/A/B/f.txt'.
            string filePath = list.RootFolder.EnsureProperty(l => l.ServerRelativeUrl).TrimEnd('/') + '/' + string.Join("/", allPath);
            return FileProvider.FileExists(filePath);
        }

        /// <summary>
        /// Saves a file to the document library.
        /// </summary>
        public SaveFileResult SaveFileToLibrary(SaveFileData saveData)
        {
            List list = saveData.List;

            // The folder is ensured first because both the unique-name step and the save need its
            // server-relative URL and its Folder object.
            FolderEnsureResult folderResult = this.EnsureFolder(list, saveData.FolderPath);

            string folderSrvRelativeUrl = folderResult.ServerRelativeUrl;
            string targetFileName = saveData.FileName;
            // Only EnsureUnique changes the name and only ShouldOverride allows replacing an
            // existing file. Any other behavior saves under the given name without override.
            if (saveData.ConflictBehavior == ESaveFileConflictResolveType.EnsureUnique)
            {
                targetFileName = this.FileProvider.EnsureUniqueFileName(list, folderSrvRelativeUrl, saveData.FileName);
            }
            Folder currFolder = folderResult.Folder;

            var fileSaveData = new FileSaveData
            {
                FileStream = saveData.FileStream != null ? saveData.FileStream : null,
                FileBytes = saveData.FileBytes != null ? saveData.FileBytes : null,
                FileName = targetFileName,
                ShouldOverride = saveData.ConflictBehavior == ESaveFileConflictResolveType.ShouldOverride,
                Folder = currFolder,
                UseChunkedUpload = saveData.UseChunkedUpload
            };

            File fileSaved = this.FileProvider.SaveFile(fileSaveData);

            string rootFolderPath = list.RootFolder.ServerRelativeUrl;
            string folderLibraryRelativeUrl = string.Empty;
            // This is a case-insensitive prefix test. Root '/sites/a/Docs' and folder
            // '/sites/a/Docs/A/B' give '/A/B', the root itself gives '', and a folder outside the
            // root leaves ''.
            if (folderSrvRelativeUrl.ToLower().IndexOf(rootFolderPath.ToLower()) == 0)
            {
                folderLibraryRelativeUrl = folderSrvRelativeUrl.Substring(rootFolderPath.Length);
            }

            return new SaveFileResult()
            {
                File = fileSaved,
                List = list,
                FolderLibraryRelativeUrl = folderLibraryRelativeUrl,
                ConflictBehavior = saveData.ConflictBehavior
            };
        }
    }

    /// <summary>
    /// Input of SaveFileToLibrary: the target list and folder path, the file name, content as a
    /// stream or bytes, the conflict behavior and the chunked-upload flag. None of these are
    /// checked here; they are passed on to the providers.
    /// </summary>
    public class SaveFileData
    {
        private List list;
        private string folderPath;
        private string fileName;
        private Stream fileStream;
        private byte[] fileBytes;
        private ESaveFileConflictResolveType conflictBehavior;
        private bool useChunkedUpload;
        public SaveFileData()
        {
        }

        public List List
        {
            get
            {
                return list;
            }

            set
            {
                list = value;
            }
        }

        public string FolderPath
        {
            get
            {
                return folderPath;
            }

            set
            {
                folderPath = value;
            }
        }

        public string FileName
        {
            get
            {
                return fileName;
            }

            set
            {
                fileName = value;
            }
        }

        /// <summary>
        /// Copied together with FileBytes into FileSaveData, and FileDataProvider.SaveFile decides
        /// which one is used.
        /// </summary>
        public Stream FileStream
        {
            get
            {
                return fileStream;
            }

            set
            {
                fileStream = value;
            }
        }

        public byte[] FileBytes
        {
            get
            {
                return fileBytes;
            }

            set
            {
                fileBytes = value;
            }
        }

        public ESaveFileConflictResolveType ConflictBehavior
        {
            get
            {
                return conflictBehavior;
            }

            set
            {
                conflictBehavior = value;
            }
        }

        public bool UseChunkedUpload
        {
            get
            {
                return useChunkedUpload;
            }

            set
            {
                useChunkedUpload = value;
            }
        }
    }

    /// <summary>
    /// Output of SaveFileToLibrary: the saved File, the list, the folder path relative to the
    /// library root (empty for the root or an unmatched folder), and the conflict behavior that was
    /// requested.
    /// </summary>
    public class SaveFileResult
    {
        private List list;
        private File file;
        private string folderLibraryRelativeUrl;
        private ESaveFileConflictResolveType conflictBehavior;
        public SaveFileResult()
        {
        }

        public List List
        {
            get
            {
                return list;
            }

            set
            {
                list = value;
            }
        }

        public File File
        {
            get
            {
                return file;
            }

            set
            {
                file = value;
            }
        }

        public string FolderLibraryRelativeUrl
        {
            get
            {
                return folderLibraryRelativeUrl;
            }

            set
            {
                folderLibraryRelativeUrl = value;
            }
        }

        public ESaveFileConflictResolveType ConflictBehavior
        {
            get
            {
                return conflictBehavior;
            }

            set
            {
                conflictBehavior = value;
            }
        }
    }
}
