using Microsoft.SharePoint.Client;
using System;
using System.IO;
using System.Linq;
using zenririx.SPApps.Common.ServerUtilities;

// Members of 015's data providers that the actions of part 002 call (ListActionDataManager,
// AddListItemAction): loading a list by URL, finding and ensuring folders, checking, naming and saving files.
namespace zenririx.CSOM.DataProviders
{
    public partial class ListDataProvider
    {
        /// <summary>
        /// The list at the given (server-relative or absolute) URL, not loaded yet.
        /// </summary>
        public List GetByUrl(string listUrl)
        {
            return Context.Web.GetList(listUrl);
        }
    }

    public partial class FolderDataProvider
    {
        /// <summary>
        /// The folder at the server-relative URL, or null when it is missing or can't be read.
        /// </summary>
        public Folder TryGetFolderByServerRelativeUrl(string folderUrl)
        {
            try
            {
                var folder = Context.Web.GetFolderByServerRelativeUrl(folderUrl);
                Context.Load(folder, f => f.ServerRelativeUrl, f => f.ListItemAllFields);
                Context.ExecuteQueryRetry();
                return folder;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Ensures each folder of the path (relative to the given folder) exists, creating the
        /// missing ones; an empty path gives the folder itself.
        /// </summary>
        public FolderEnsureResult EnsureFolderPath(Folder rootFolder, string path)
        {
            Folder current = rootFolder;
            foreach (var segment in (path ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                current = current.Folders.Add(segment);
            }
            Context.Load(current, f => f.ServerRelativeUrl, f => f.ListItemAllFields);
            Context.ExecuteQueryRetry();
            return new FolderEnsureResult
            {
                Folder = current,
                FolderItem = current.ListItemAllFields,
                ServerRelativeUrl = current.ServerRelativeUrl
            };
        }
    }

    public partial class FileDataProvider
    {
        /// <summary>
        /// True when a file exists at the server-relative URL.
        /// </summary>
        public bool FileExists(string fileServerRelativeUrl)
        {
            try
            {
                var file = Context.Web.GetFileByServerRelativeUrl(fileServerRelativeUrl);
                Context.Load(file, f => f.Exists);
                Context.ExecuteQueryRetry();
                return file.Exists;
            }
            catch (ServerException)
            {
                return false;
            }
        }

        /// <summary>
        /// The file name itself when the folder has no file of that name, else the first free
        /// "name (n).ext".
        /// </summary>
        public string EnsureUniqueFileName(List list, string folderServerRelativeUrl, string fileName)
        {
            string folderUrl = folderServerRelativeUrl.TrimEnd('/');
            string name = Path.GetFileNameWithoutExtension(fileName);
            string extension = Path.GetExtension(fileName);
            string candidate = fileName;
            for (int i = 1; FileExists(folderUrl + "/" + candidate); i++)
            {
                candidate = string.Format("{0} ({1}){2}", name, i, extension);
            }
            return candidate;
        }

        /// <summary>
        /// Adds the file to the folder (replacing a file of the same name only when ShouldOverride)
        /// and returns it loaded.
        /// </summary>
        public Microsoft.SharePoint.Client.File SaveFile(FileSaveData saveData)
        {
            var creation = new FileCreationInformation
            {
                Url = saveData.FileName,
                Overwrite = saveData.ShouldOverride
            };
            if (saveData.FileBytes != null)
            {
                creation.Content = saveData.FileBytes;
            }
            else
            {
                creation.ContentStream = saveData.FileStream;
            }
            var file = saveData.Folder.Files.Add(creation);
            Context.Load(file, f => f.ServerRelativeUrl, f => f.Name, f => f.ListItemAllFields);
            Context.ExecuteQueryRetry();
            return file;
        }
    }

    public partial class FileSaveData
    {
        /// <summary>
        /// Upload in chunks (large files); the file is sent whole either way here.
        /// </summary>
        public bool UseChunkedUpload { get; set; }
    }
}
