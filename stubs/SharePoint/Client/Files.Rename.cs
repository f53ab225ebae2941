// Stand-in for SharePoint renaming a document (or folder) of a library when its item's FileLeafRef is set and the
// item is updated (for 002's ResizeImageAction): the file takes the new name in its
// folder (FileRef, and the paths of what a folder holds, follow); a name another item of the folder has fails
// the query as on a server, and the item keeps its name. A File object, once found, stays bound to its item while
// the item is in the list (as a server's object identity), so a file renamed or moved is still the same file.
using System;
using System.Linq;
using Microsoft.SharePoint.Client.StandIn;

namespace Microsoft.SharePoint.Client
{
    public partial class ListItem
    {
        static void RenameInLibrary(ListData list, ItemData item)
        {
            string old = (string)item.Values["FileRef"], dir = (string)item.Values["FileDirRef"];
            var target = dir + "/" + (string)item.Values["FileLeafRef"];
            if (string.Equals(old, target, StringComparison.Ordinal)) return;
            if (list.Items.Any(i => i != item && string.Equals((string)i.Values["FileRef"], target, StringComparison.OrdinalIgnoreCase)))
            {
                item.Values["FileLeafRef"] = old.Substring(dir.Length + 1);
                throw new ServerException($"A file or folder with the name {target} already exists.", "Microsoft.SharePoint.SPException", -2130575257);
            }
            Folder.Move(list, item, target);
        }
    }

    public partial class File
    {
        static Func<ItemData> Sticky(List list, Func<ItemData> find)
        {
            ItemData found = null;
            return () =>
            {
                var item = find();
                if (item != null) return found = item;
                return found != null && list != null && list.Data.Items.Contains(found) ? found : null;
            };
        }
    }
}
