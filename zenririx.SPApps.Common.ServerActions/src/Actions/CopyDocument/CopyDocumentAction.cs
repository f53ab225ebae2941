/*
 * Copies a document by reusing the shared file-transfer action. IsMoveMode returns false to select
 * copy rather than move, and the typed settings are kept on the ActionData property.
 */
using zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;

namespace zenririx.SPApps.Common.ServerActions.Actions.CopyDocument
{
    public class CopyDocumentAction : TransferFileAction
    {
        public CopyDocumentAction(CopyDocumentActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            ActionData = actionData;
        }

        protected CopyDocumentActionData ActionData
        {
            get;
            set;
        }

        internal override bool IsMoveMode()
        {
            return false;
        }
    }
}
