/*
 * Marks a copy or move source as a file or folder, with File as the default.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon
{
    internal enum ECopyMoveSourceObjectType
    {
        File = 0,
        Folder = 1
    }
}
