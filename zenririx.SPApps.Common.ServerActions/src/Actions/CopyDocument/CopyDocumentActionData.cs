/*
 * Settings for the copy-document action; beyond the inherited file-transfer settings it adds
 * nothing and only supplies GetExecutor, which wraps these settings and the runner data in a new
 * CopyDocumentAction.
 */
using zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon;
using zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon.Constants;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;

namespace zenririx.SPApps.Common.ServerActions.Actions.CopyDocument
{
    public class CopyDocumentActionData : TransferFileActionData
    {
        public CopyDocumentActionData()
        {

        }

        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new CopyDocumentAction(this, runnerData);
        }
    }
}
