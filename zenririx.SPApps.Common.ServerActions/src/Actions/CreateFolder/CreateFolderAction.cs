/*
 * Ensures a folder exists in a list and optionally sets its content type, as a list-item action.
 * ExecuteSpecificListActionAsync turns the evaluated expressions into a model keyed by input name
 * and passes it to RunExecuteCreateFolderAction. That method reads the target sub-folder and
 * content type id and ensures the folder, changing its content type when needed. It then publishes
 * the folder's id and URLs as outputs and hands the folder item to the version handler when one is
 * set.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.CamlQuery;
using zenririx.SPApps.Common.CamlQuery.Mapping;
using zenririx.SPApps.Common.CamlQuery.Mapping.ContentType;
using zenririx.SPApps.Common.CamlQuery.Mapping.List;
using zenririx.SPApps.Common.ServerActions.Actions.ListItemCommon;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Common;
using zenririx.SPApps.Common.ServerAPI.Logging;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerExpressions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.CreateFolder
{
    public class CreateFolderAction : ListItemAction
    {
        public CreateFolderAction(CreateFolderActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            this.ActionData = actionData;
        }

        protected CreateFolderActionData ActionData
        {
            get;
            set;
        }

        protected async override Task ExecuteSpecificListActionAsync(Microsoft.SharePoint.Client.List list, ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            Dictionary<string, ExpressionEvaluationResult> model = this.GetEvaluationResultModel(evaluationResults);

            await this.RunExecuteCreateFolderAction(list, model);
        }

        private async Task RunExecuteCreateFolderAction(List list, Dictionary<string, ExpressionEvaluationResult> model)
        {
            // Die Eingänge
            string targetFolderLibraryRelativeUrl = (string)model[EReservedExpressionInput.TARGET_SUB_FOLDER.ToString()].EvaluationResult;
            
            // The value is cast straight to string, so an evaluated value of another type throws
            // here; an empty string skips the content type change below.
            string newContentTypeId = (string)model[CTField.CONTENT_TYPE_ID_FIELD_NAME].EvaluationResult;

            var folderResult = this.ListActionDataManager.EnsureFolder(list, targetFolderLibraryRelativeUrl);

            // Reads the folder item's current content type id so no update is sent when the
            // requested id already matches.
            var currentFolderContentTypeId = folderResult.FolderItem[CTField.CONTENT_TYPE_ID_FIELD_NAME].ToString();

            // The content type changes only when a non-empty id is given, differs from the current
            // one by ordinal comparison, and exists on the list; otherwise the folder keeps its
            // type.
            if (newContentTypeId.Length > 0 && !string.Equals(currentFolderContentTypeId, newContentTypeId) && list.ContentTypeExistsById(newContentTypeId))
            {
                folderResult.FolderItem[CTField.CONTENT_TYPE_ID_FIELD_NAME] = newContentTypeId;
                // A failed content type update is only logged as a warning under the content type
                // subject, so the action continues and the folder outputs are still set.
                try
                {
                    folderResult.FolderItem.Update();
                    await this.ExecutionContext.AppPrincialContext.ExecuteQueryRetryAsync();
                }
                catch (Exception ex)
                {
                    this.WriteWarningToLogHistory(LogReservedSubject.CONTENT_TYPE.ToString(), ex.Message);
                }
            }

            var hostUrl = UrlUtility.GetHostUrl(this.ExecutionContext.WebUrl);
            // Url joins the host of the executing web with the folder's server-relative URL, while
            // LibraryRelativeUrl echoes the evaluated input path unchanged rather than a value
            // read back from the folder.
            CreateFolderActionOutputs outputs = new CreateFolderActionOutputs()
            {
                ItemID = folderResult.FolderItem.Id,
                Url = UrlUtility.CombineUrl(hostUrl, folderResult.ServerRelativeUrl),
                ServerRelativeUrl = folderResult.ServerRelativeUrl,
                LibraryRelativeUrl = targetFolderLibraryRelativeUrl
            };

            this.SetOutput(outputs);

            // The null-conditional call skips version saving when no ListItemVersionHandler is
            // set; it runs only after the outputs are in place.
            this.ListItemVersionHandler?.SaveListItemVersionValue(folderResult.FolderItem,list);
        }

        protected override BaseActionData GetActionData()
        {
            return this.ActionData;
        }
    }
}
