/*
 * Moves a document by reusing the TransferFileAction behaviour and overriding IsMoveMode to return
 * true. It also keeps the action data in its MoveDocumentActionData type for subclasses.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.MoveDocument
{
    using zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon;
    using zenririx.SPApps.Common.ServerActions.ActionsRunner;
    using zenririx.SPApps.Common.ServerExpressions;
    using Microsoft.SharePoint.Client;

    public class MoveDocumentAction : TransferFileAction
    {
        private zenririx.SPApps.Common.ServerActions.Actions.MoveDocument.MoveDocumentActionData actionData;

        public MoveDocumentAction(zenririx.SPApps.Common.ServerActions.Actions.MoveDocument.MoveDocumentActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            this.ActionData = actionData;
        }

        /// <summary>
        /// Always true; this override is the only behaviour this class changes in its
        /// TransferFileAction base.
        /// </summary>
        internal override bool IsMoveMode() => 
            true;

        protected zenririx.SPApps.Common.ServerActions.Actions.MoveDocument.MoveDocumentActionData ActionData
        {
            get => 
                this.actionData;
            set => 
                this.actionData = value;
        }
    }
}
