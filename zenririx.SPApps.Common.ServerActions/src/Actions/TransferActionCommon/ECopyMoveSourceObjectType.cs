/*
 * Internal choice between two source kinds, where File is 0.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon
{
    internal enum ECopyMoveSourceObjectType
    {
        File,
        Folder
    }
}
