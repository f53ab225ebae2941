/*
 * Settings for the copy-folder action; it inherits all folder-transfer settings and only overrides
 * GetExecutor to create a CopyFolderAction from itself and the runner data.
 */
using zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;

namespace zenririx.SPApps.Common.ServerActions.Actions.CopyFolder
{
    public class CopyFolderActionData : TransferFolderActionData
    {
        public CopyFolderActionData()
        {

        }

        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new CopyFolderAction(this, runnerData);
        }
    }
}
