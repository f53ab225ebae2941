/*
 * Carries one item read from an archive source: folder flag, name, server-relative URL and length.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateArchive
{
    internal class GenerateArchiveSourceItem
    {
        public bool IsFolder { get; set; }

        public string Name { get; set; }
        
        public string ServerRelativeUrl { get; set; }

        public long Length { get; set; }
    }
}
