/*
 * Describes one archive entry; an entry without a server-relative URL counts as a directory.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateArchive
{
    internal class GenerateArchiveEntry
    {
        public string EntryName { get; set; }

        public string ServerRelativeUrl { get; set; }

        public long Length { get; set; }

        public bool IsDirectory => ServerRelativeUrl == null;
    }
}
