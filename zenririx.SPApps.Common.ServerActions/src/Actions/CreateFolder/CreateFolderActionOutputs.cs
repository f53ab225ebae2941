/*
 * Plain holder for the create-folder action's outputs: the folder item's id, its absolute and
 * server-relative URLs, and the library-relative path that was requested.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.CreateFolder
{
    class CreateFolderActionOutputs
    {
        public CreateFolderActionOutputs() { }

        public int ItemID { get; set; }

        public string Url { get; set; }

        public string ServerRelativeUrl { get; set; }

        public string LibraryRelativeUrl { get; set; }
    }
}
