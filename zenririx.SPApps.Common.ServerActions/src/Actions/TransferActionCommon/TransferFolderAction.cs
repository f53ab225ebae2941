/*
 * Resolves the source of a folder transfer. It takes the evaluated ListFolderPath value, joins it
 * onto the source list's root folder URL, and asks FolderDataProvider for the folder at that
 * server-relative URL. A folder that is found is wrapped as a CopyMoveSourceObject of type Folder,
 * and a null result becomes an exception naming the path.
 */
using zenririx.CSOM.DataProviders;
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon
{
    public abstract class TransferFolderAction : TransferAction
    {
        private TransferFolderActionData _ActionData;

        public TransferFolderAction(TransferFolderActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            ActionData = actionData;
        }

        protected new TransferFolderActionData ActionData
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
            // A missing ListFolderPath key throws here. A null evaluation result gives a null
            // path, which fails inside EnsureListFolderServerRelativeUrl and is reported through
            // its catch.
            string listFolderPath = values["ListFolderPath"].EvaluationResult?.ToString();
            string serverRelativeUrl = EnsureListFolderServerRelativeUrl(sourceList, listFolderPath);

            Folder sourceFolder = await new FolderDataProvider(SourceSiteContext).TryGetFolderByServerRelativeUrlAsync(serverRelativeUrl);
            if (sourceFolder != null)
            {
                return new CopyMoveSourceObject()
                {
                    SPObject = sourceFolder,
                    ObjectType = ECopyMoveSourceObjectType.Folder,
                    ServerRelativeUrl = sourceFolder.ServerRelativeUrl
                };
            }
            else
            {
                throw new Exception("Path '" + serverRelativeUrl + "' does not exists in the list/library.");
            }
        }

        private string EnsureListFolderServerRelativeUrl(List list, string relativeUrl)
        {
            // Trimming both sides keeps exactly one slash at the join: root '/sites/a/Docs/' with
            // path '/X/Y' gives '/sites/a/Docs/X/Y'. RootFolder.ServerRelativeUrl must already be
            // loaded on the list, since CSOM throws on reading an unloaded property.
            try
            {
                if (UrlUtility.IsUrlHasValidChars(relativeUrl))
                {
                    throw new Exception("Invlid folder path specified. Please check the configuration.");
                }

                // Root folder url => like '/sites/support/Documents'
                // Sub folder url => 'Test1/Test2/Test3'
                // Return path is => '/sites/support/Documents/Test1/Test2/Test3'
                string serverRelativeUrl = list.RootFolder.ServerRelativeUrl.TrimEnd('/') + "/" + relativeUrl.TrimStart('/');
                return serverRelativeUrl;
            }
            catch (Exception ex)
            {
                // Every failure in this method, including the path check above, surfaces as a
                // plain Exception whose message carries the relative path and the inner message.
                throw new Exception("Invalid list relative url specified. RelateUrl=" + relativeUrl + ", Exception: " + ex.Message);
            }
        }
    }
}
