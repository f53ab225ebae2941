/*
 * Bundles a folder's list item, its Folder object and its server-relative URL as plain settable
 * properties; nothing here keeps the three consistent.
 */
using Microsoft.SharePoint.Client;

namespace zenririx.CSOM.DataProviders
{
    public class FolderEnsureResult
    {
        ListItem folderItem;
        public ListItem FolderItem { get => folderItem; set => folderItem = value; }

        Folder folder;
        public Folder Folder { get => folder; set => folder = value; }

        string serverRelativeUrl;
        public string ServerRelativeUrl { get => serverRelativeUrl; set => serverRelativeUrl = value; }
    }
}
