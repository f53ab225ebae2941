/*
 * Data shapes used while building an archive. Raw per-source settings are parsed into list URLs
 * with integer IDs, those IDs are expanded into items, and the items become named ZIP entries.
 * Entries without a server URL stand for directories.
 */
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateArchive
{
    public class GenerateArchiveSourceProps
    {
        public string ListUrl { get; set; }

        public string ListUrlType { get; set; }

        /// <summary>
        /// Raw string that is evaluated and then split into integer IDs, with blank values skipped.
        /// </summary>
        public string ListItemIds { get; set; }
    }

    public class GenerateArchiveSourceData
    {
        public string ListUrl { get; set; }

        /// <summary>
        /// Defaults to an empty list, so a source with no IDs still has a list that can be counted.
        /// </summary>
        public List<int> ItemIds { get; set; } = new List<int>();
    }

    public class GenerateArchiveSourceItem
    {
        public string Name { get; set; }

        public string ServerRelativeUrl { get; set; }

        public long Length { get; set; }

        public bool IsFolder { get; set; }
    }

    public class GenerateArchiveEntry
    {
        public string EntryName { get; set; }

        public string ServerRelativeUrl { get; set; }

        public long Length { get; set; }

        public bool IsDirectory
        {
            // Entries are marked as directories only by leaving ServerRelativeUrl null. Setting a
            // URL on an entry turns it into a file that will be downloaded.
            get { return ServerRelativeUrl == null; }
        }
    }
}
