/*
 * Holds the settings for a move-document action, inheriting all data from TransferFileActionData.
 * GetExecutor pairs it with a new MoveDocumentAction for the given runner data.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.MoveDocument
{
    using zenririx.SPApps.Common.ServerActions.Actions;
    using zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon;
    using zenririx.SPApps.Common.ServerActions.ActionsRunner;

    public class MoveDocumentActionData : TransferFileActionData
    {
        public MoveDocumentActionData()
        {
        }

        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData) => 
            new MoveDocumentAction(this, runnerData);
    }
}
