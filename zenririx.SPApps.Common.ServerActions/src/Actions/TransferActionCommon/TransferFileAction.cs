/*
 * Resolves the source of a file transfer. It reads the evaluated ListItemId value, fetches that
 * list item from the source site with its file, folder and content type loaded, and wraps the
 * item's file as a CopyMoveSourceObject. EnsureSourceObjectAsync overrides the TransferAction
 * member and rejects items whose content type counts as a folder, because TransferFolderAction
 * handles folders.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon
{
    public abstract class TransferFileAction : TransferAction
    {
        private TransferFileActionData _ActionData;

        public TransferFileAction(TransferFileActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            ActionData = actionData;
        }

        /// <summary>
        /// Hides the base ActionData with new, so code in this class sees the
        /// TransferFileActionData type, while callers holding a TransferAction reference still get
        /// the base property.
        /// </summary>
        protected new TransferFileActionData ActionData
        {
            get
            {
                return _ActionData;
            }
            set
            {
                _ActionData = value;
            }
        }

        internal override async Task<CopyMoveSourceObject> EnsureSourceObjectAsync(List sourceList, Dictionary<string, ExpressionEvaluationResult> values)
        {
            ListItem item = await EnsureSourceListItemAsync(sourceList, values);

            // Reading ContentType.Id works only because EnsureSourceListItemAsync loaded
            // ContentType before the query ran.
            string itemContentTypeId = item.ContentType.Id.ToString();

            if (IsFolderContentType(itemContentTypeId))
            {
                throw new Exception("File action cannot handle a folders. This should have been throwed when transfor folder action is created.");
            }
            else
            {
                return new CopyMoveSourceObject()
                {
                    SPObject = item.File,
                    ObjectType = ECopyMoveSourceObjectType.File,
                    ServerRelativeUrl = item.File.ServerRelativeUrl
                };
            }
        }

        private async Task<ListItem> EnsureSourceListItemAsync(List sourceList, Dictionary<string, ExpressionEvaluationResult> values)
        {
            try
            {
                ListItem fileListItem = null;

                // A missing ListItemId key throws KeyNotFoundException here. The catch below turns
                // that, a parse failure or a query failure into one plain Exception prefixed with
                // this class and method name.
                object itemIdEvalResult = values["ListItemId"].EvaluationResult;
                int itemId = ListActionDataManager.ParseItemId(itemIdEvalResult);
                fileListItem = sourceList.GetItemById(itemId.ToString());

                SourceSiteContext.Load(fileListItem, a =>
                        a.File,
                        a => a.Folder,
                        a => a.ContentType
                        );

                await SourceSiteContext.ExecuteQueryRetryAsync();

                return fileListItem;
            }
            catch (Exception ex)
            {
                throw new Exception("TransferFileAction:EnsureSourceListItemAsync| Exception occured: " + ex.Message);
            }
        }
    }
}
