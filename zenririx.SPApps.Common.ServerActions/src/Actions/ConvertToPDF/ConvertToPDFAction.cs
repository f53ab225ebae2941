/*
 * Converts a list item's file to PDF and saves the result to a document library as a list-item
 * action. ExecuteSpecificListActionAsync turns the evaluated expression results into a model keyed
 * by reserved input names. It hands the source list and item id to an Office-to-PDF converter,
 * then passes the returned stream and source path to SaveFileAsync. SaveFileAsync resolves the
 * target web, list, folder, conflict behaviour and file name from the same model, and
 * CompleteOutput turns the saved file into the action outputs.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.CamlQuery;
using zenririx.SPApps.Common.CamlQuery.Mapping;
using zenririx.SPApps.Common.ServerActions.Actions.Common.FileConverters;
using zenririx.SPApps.Common.ServerActions.Actions.ListItemCommon;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Common;
using zenririx.SPApps.Common.ServerAPI.Logging;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerUtilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.ConvertToPDF
{
    public class ConvertToPDFAction : ListItemAction
    {
        /// <summary>
        /// The typed settings are kept alongside those passed to the base so SaveFileAsync can read
        /// TargetType.
        /// </summary>
        public ConvertToPDFAction(ConvertToPDFActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            this.ActionData = actionData;
        }

        protected ConvertToPDFActionData ActionData
        {
            get;
            set;
        }

        protected async override Task ExecuteSpecificListActionAsync(List sourceList, ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            Dictionary<string, ExpressionEvaluationResult> model = this.GetEvaluationResultModel(evaluationResults);

            // The source item id comes from the evaluated model rather than the item parameter,
            // and a missing key makes the dictionary indexer throw.
            object sourceItemlId = model[EReservedExpressionInput.CURRENT_SOURCE_ITEM_ID.ToString()].EvaluationResult;
            int itemId = this.ListActionDataManager.ParseItemId(sourceItemlId);

            // The converter returns a tuple: Item1 is the PDF stream and Item2 the source file
            // path, whose base name becomes the default target name.
            var targetFileMetadatas = await new OfficeToPdfConverter(ExecutionContext.AppPrincialContext).ConvertAsync(sourceList, itemId);

            // The using block keeps the stream open through both the upload and CompleteOutput,
            // and disposes it even if saving throws.
            using (Stream targetFileStream = targetFileMetadatas.Item1)
            {
                var result = await this.SaveFileAsync(targetFileMetadatas.Item2, targetFileStream, model);

                this.CompleteOutput(result.FolderLibraryRelativeUrl, result.File);
            }
        }

        /// <summary>
        /// Builds the upload name. With no evaluated name, it uses the source base name plus the
        /// PDF extension constant. Otherwise it keeps the evaluated name when its extension already
        /// equals that constant, ignoring case, and appends the constant when it does not. For
        /// example, "Summary.docx" keeps its ".docx" and gets the constant appended after it.
        /// </summary>
        protected string EnsureTargetFileName(string currentFileName, string evaluatedFileName)
        {
            string targetUploadFileName = currentFileName + CommonConstants.PDF_FILE_EXTENSION;

            if (!string.IsNullOrEmpty(evaluatedFileName))
            {
                targetUploadFileName = evaluatedFileName;

                string targetFileNameExtension = Path.GetExtension(targetUploadFileName);

                if (string.IsNullOrEmpty(targetFileNameExtension) || !string.Equals(targetFileNameExtension, CommonConstants.PDF_FILE_EXTENSION, StringComparison.OrdinalIgnoreCase))
                {
                    targetUploadFileName = evaluatedFileName + CommonConstants.PDF_FILE_EXTENSION;
                }
            }

            return targetUploadFileName;
        }

        protected async Task<SaveFileResult> SaveFileAsync(string originalFilePath, Stream newFilestream, Dictionary<string, ExpressionEvaluationResult> values)
        {
            // Only TARGET_TYPE_SAVE_TO_LIBRARY is handled; any other parsed value, including the
            // NONE default, ends in the exception below.
            TargetType targetType = StringEnum.Parse(this.ActionData.TargetType, TargetType.NONE);

            if (targetType == TargetType.TARGET_TYPE_SAVE_TO_LIBRARY)
            {
                // The null-conditional ToString leaves an input null when its expression evaluated
                // to null, but the dictionary lookup still throws if the key is absent.
                string targetWeb = values[EReservedExpressionInput.TARGET_WEB.ToString()].EvaluationResult?.ToString();
                string targetList = values[EReservedExpressionInput.TARGET_LIST.ToString()].EvaluationResult?.ToString();
                string conflictResolveTypeStr = values[EReservedExpressionInput.CONFLICT_RESOLVE_TYPE.ToString()].EvaluationResult?.ToString();
                zenririx.CSOM.DataProviders.ESaveFileConflictResolveType conflictType = EnumUtil.ParseEnum<zenririx.CSOM.DataProviders.ESaveFileConflictResolveType>(conflictResolveTypeStr);
                string targetFileName = values[EReservedExpressionInput.TARGET_FILE_NAME.ToString()].EvaluationResult?.ToString();
                // Only the base name of the source path is kept, so the source extension is
                // dropped before EnsureTargetFileName adds the PDF one.
                string fileNameWithoutExt = Path.GetFileNameWithoutExtension(originalFilePath);

                string newUploadFileName = this.EnsureTargetFileName(fileNameWithoutExt, targetFileName);
                string targetFolderPath = values[EReservedExpressionInput.TARGET_SUB_FOLDER.ToString()].EvaluationResult?.ToString();

                // The target list is loaded from the evaluated web and list names on each run,
                // with LoadListProps naming the properties requested.
                List list = await this.ListActionDataManager.LoadListAsync(targetWeb, targetList, this.LoadListProps, false);

                SaveFileData saveFileData = new SaveFileData()
                {
                    List = list,
                    FileStream = newFilestream,
                    ConflictBehavior = conflictType,
                    FileName = newUploadFileName,
                    FolderPath = targetFolderPath
                };

                SaveFileResult result = this.ListActionDataManager.SaveFileToLibrary(saveFileData);

                return result;
            }
            else
            {
                throw new Exception("Unsupported target type!");
            }
        }

        /// <summary>
        /// The absolute Url joins the host of the executing web with the file's server-relative
        /// URL. LibraryRelativeUrl joins the library-relative folder and file name, combines the
        /// result with "/", then drops the first character of that combined path.
        /// </summary>
        private void CompleteOutput(string libraryRelativeUrl, Microsoft.SharePoint.Client.File file)
        {
            ListItem listItem = file.ListItemAllFields;
            string fileName = file.Name;
            string fileServerRelativeUrl = file.ServerRelativeUrl;

            var hostUrl = UrlUtility.GetHostUrl(this.ExecutionContext.WebUrl);
            ConvertToPDFActionOutputs outputs = new ConvertToPDFActionOutputs()
            {
                ItemID = listItem.Id,
                FileName = fileName,
                Url = UrlUtility.CombineUrl(hostUrl, fileServerRelativeUrl),
                ServerRelativeUrl = fileServerRelativeUrl,
                LibraryRelativeUrl = UrlUtility.CombineUrl("/",  UrlUtility.CombineUrl(libraryRelativeUrl, fileName)).Substring(1)
            };
            this.SetOutput(outputs);
        }
    }
}
