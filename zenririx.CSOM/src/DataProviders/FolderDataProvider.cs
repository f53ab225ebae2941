/*
 * Wraps folder and file lookups over the base provider's client context. EnsureFolder and GetFile
 * only build client objects, so a caller must execute the context before their values can be read.
 * TryGetFolderByServerRelativeUrlAsync runs its own query and returns null on any failure.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace zenririx.CSOM.DataProviders
{
    using Microsoft.SharePoint.Client;

    public partial class FolderDataProvider : BaseDataProvider
    {
        public FolderDataProvider(ClientContext context) : base(context)
        {
        }

        /// <summary>
        /// Creates non-doclib folder(if not exist)
        /// </summary>
        /// <param name="list"></param>
        /// <param name="folderName"></param>
        /// <returns></returns>
        public Folder EnsureFolder(List list, string folderName)
        {
            // The item creation and folder lookup are queued inside an exception handling scope on
            // the context; nothing is sent to the server here.
            using (new ExceptionHandlingScope(Context).StartScope())
            {
                ListItemCreationInformation folderCreationInformation = new ListItemCreationInformation
                {
                    UnderlyingObjectType = FileSystemObjectType.Folder,
                    LeafName = folderName,
                };

                ListItem folderListItem = list.AddItem(folderCreationInformation);
                folderListItem["Title"] = folderName;
                folderListItem.Update();

                // The folder is looked up by folderName under the list's root folder, so it
                // resolves only after the caller executes the context.
                return list.RootFolder.Folders.GetByUrl(folderName);
            }
        }

        /// <summary>
        /// Intentionally does not use Context
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public File GetFile(Folder folder, string fileName)
        {
            var file = folder.GetFile(fileName);
            // A file whose Exists flag is false comes back as null, so callers test for null
            // rather than Exists.
            if (!file.Exists)
            {
                file = null;
            }
            return file;
        }

        public async Task<Folder> TryGetFolderByServerRelativeUrlAsync(string folderUrl)
        {
            Folder folder = null;

            try
            {
                folder = Context.Web.GetFolderByServerRelativeUrl(folderUrl);
                Context.Load(folder, f => f.ServerRelativeUrl, f => f.ListItemAllFields);
                await Context.ExecuteQueryRetryAsync();
            }
            catch
            {
                // Any exception from the query, including one for a folder that does not exist,
                // turns into a null result.
                folder = null;
            }

            return folder;
        }
    }
}
