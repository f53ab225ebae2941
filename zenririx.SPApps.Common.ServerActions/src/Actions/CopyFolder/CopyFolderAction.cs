/*
 * Copies a folder through the shared folder-transfer action. IsMoveMode is overridden to false to
 * select copy rather than move. SameWebCopyMoveOptimization is also overridden to false, turning
 * that optimization off for this action.
 */
using zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;

namespace zenririx.SPApps.Common.ServerActions.Actions.CopyFolder
{
    public class CopyFolderAction : TransferFolderAction
    {
        public CopyFolderAction(CopyFolderActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            ActionData = actionData;
        }

        protected CopyFolderActionData ActionData
        {
            get;
            set;
        }

        internal override bool IsMoveMode()
        {
            return false;
        }

        internal override bool SameWebCopyMoveOptimization()
        {
            return false;
        }
    }
}
