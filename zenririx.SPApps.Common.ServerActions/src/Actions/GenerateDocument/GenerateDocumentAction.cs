/*
 * Runs the generate-document action. Evaluated expression results, keyed by property name, feed a
 * DocX generator, and the stream it returns is saved into a document library. The saved file's
 * details then become the action outputs. ProcessEvaluationActionDataProperties flattens the
 * Template, Data and Target objects so that each JSON-named inner property becomes its own
 * expression. That is why SaveFileAsync can look up values by target and template property names.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Threading.Tasks;
    using CSOM.DataProviders;
    using Microsoft.SharePoint.Client;
    using Newtonsoft.Json;
    using SPApps.Common.ServerAPI.Utilities;
    using SPApps.Common.ServerExpressions;
    using SPApps.Common.ServerActions.Common;
    using SPApps.Common.ServerActions.ActionsRunner;
    using SPApps.Common.ServerUtilities;
    using Actions.DocumentGenerator.DocXFileGenerator;
    using System.Linq.Expressions;

    public class GenerateDocumentAction : BaseAction
    {
        public GenerateDocumentAction(GenerateDocumentActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            this.ActionData = actionData;
            // Built from the app principal context; the same manager both loads the target list
            // and saves the file.
            this.ListActionDataManager = new ListActionDataManager(this.ExecutionContext.AppPrincialContext);
        }

        protected GenerateDocumentActionData ActionData { get; set; }

        protected ListActionDataManager ListActionDataManager { get; set; }

        protected override async Task ExecuteActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            // With no evaluation results, nothing is generated or saved and no outputs are set.
            if (evaluationResults.HasElements())
            {
                Dictionary<string,ExpressionEvaluationResult> values = this.GetEvaluationResultModel(evaluationResults);
                DocXFileGenerator generator = new DocXFileGenerator(this.ExecutionContext, this.ExpressionsValuesManager.ContextData, values);
                // The stream is disposed only after saving and setting outputs, so the save must
                // finish reading it inside this block.
                using (MemoryStream newFilestream = await generator.GenerateDocumentAsync())
                {                
                    SaveFileResult saveToSiteResult = await this.SaveFileAsync(newFilestream, values);

                    this.SetOutputs(saveToSiteResult.FolderLibraryRelativeUrl, saveToSiteResult.File);
                }
            }
        }

        private void SetOutputs(string FolderLibraryRelativeUrl, Microsoft.SharePoint.Client.File file)
        {
            ListItem createdItem = file.ListItemAllFields;
            string FileName = file.Name;
            string ServerRelativeUrl = file.ServerRelativeUrl;

            // The absolute Url joins the host part of the web URL with the file's server-relative
            // path.
            var hostName = UrlUtility.GetHostUrl(this.ExecutionContext.WebUrl);

            // For LibraryRelativeUrl, Substring(1) drops the first character of the combined web,
            // folder and file path, so a result that starts with a slash loses it.
            GenerateDocumentActionOutputs outputs = new GenerateDocumentActionOutputs()
            {
                ItemID = createdItem.Id,
                FileName = FileName,
                Url = UrlUtility.CombineUrl(hostName, ServerRelativeUrl),
                ServerRelativeUrl = ServerRelativeUrl,
                LibraryRelativeUrl = UrlUtility.CombineUrl(this.ExecutionContext.WebRelativeUrl, UrlUtility.CombineUrl(FolderLibraryRelativeUrl, FileName)).Substring(1),
            };

            this.SetOutput(outputs);
        }

        protected override List<string> ProcessEvaluationActionDataProperties(
            BaseActionData actionData, PropertyInfo prop,
            JsonPropertyAttribute propAttr)
        {
            List<string> expressions = new List<string>();
            // Only these three wrapper properties are flattened; every other property goes through
            // the base handling unchanged.
            if (propAttr.PropertyName == "Data" || propAttr.PropertyName == "Target" || propAttr.PropertyName == "Template")
            {
                object val = prop.GetValue(actionData);
                PropertyInfo[] innerProps = val.GetType().GetProperties();
                foreach (PropertyInfo innerProp in innerProps)
                {
                    object[] customAttributes = innerProp.GetCustomAttributes(true);
                    foreach (object innerAttr in customAttributes)
                    {
                        // Each JSON-attributed inner property adds one expression, and its JSON
                        // name is appended in step, so names and expressions keep the same order.
                        // Non-string values such as ShouldOverwrite pass through ToString, and
                        // null properties pass null.
                        if (innerAttr is JsonPropertyAttribute innerPropAttr)
                        {
                            var rawValue = innerProp.GetValue(val)?.ToString();
                            var innerExpression = this.PrepareValueAsString(rawValue);
                            expressions.Add(innerExpression);
                            this.dataActionProps.Add(innerPropAttr.PropertyName);
                        }
                    }
                }

                return expressions;
            }

            return base.ProcessEvaluationActionDataProperties(actionData, prop, propAttr);
        }

        protected async Task<SaveFileResult> SaveFileAsync(Stream newFilestream, Dictionary<string, ExpressionEvaluationResult> values)
        {
            // The keys are the inner JSON names, which match these property names. A missing key
            // makes the dictionary indexer throw KeyNotFoundException.
            string targetLibraryUrl = values[nameof(GenerateDocumentActionTargetData.TargetLibraryUrl)].EvaluationResult?.ToString();
            // ShouldOverwrite true maps to Overwrite; false maps to Replace.
            ESaveFileConflictResolveType conflictBehavior = this.ActionData.Target.ShouldOverwrite ? ESaveFileConflictResolveType.Overwrite : ESaveFileConflictResolveType.Replace;
            string targetFileName = values[nameof(GenerateDocumentActionTargetData.FileName)].EvaluationResult?.ToString();
            string templatePath = values[nameof(GenerateDocumentActionTemplateData.TemplateRelativePath)].EvaluationResult?.ToString();
            string evaluatedTargetFileName = this.EnsureTargetFileName(targetFileName, templatePath);

            string targetSubfolder = values[nameof(GenerateDocumentActionTargetData.Subfolder)].EvaluationResult?.ToString();
            // The list is loaded by URL relative to the current site, with its RootFolder
            // requested.
            Microsoft.SharePoint.Client.List targetList = await this.ListActionDataManager.LoadListAsync(
                targetLibraryUrl,
                ListUrlType.CURRENT_SITE_URL_TYPE.GetStringValue(),
                new Expression<Func<Microsoft.SharePoint.Client.List, object>>[] { list => list.RootFolder },
                false);
            SaveFileData saveData = new SaveFileData()
            {
                List = targetList,
                FileStream = newFilestream,
                ConflictBehavior = conflictBehavior,
                FileName = evaluatedTargetFileName,
                FolderPath = targetSubfolder,
            };
            // The save itself is a synchronous call, even though the method is async.
            SaveFileResult saveToSiteResult = this.ListActionDataManager.SaveFileToLibrary(saveData);
            return saveToSiteResult;
        }

        /// <summary>
        /// Appends the template's extension when the name lacks it. For example, "Report" with
        /// template "/T/Form.DOCX" gives ".docx" and "Report.docx", while "Report.DOCX" stays as is
        /// because the check ignores case. A template with no extension gives an empty extension,
        /// which every name ends with, so the name is left unchanged.
        /// </summary>
        protected string EnsureTargetFileName(string evaluatedFileName, string evaluatedTemplatePath)
        {
            string ext = Path.GetExtension(evaluatedTemplatePath).ToLower();
            return !evaluatedFileName.EndsWith(ext, StringComparison.OrdinalIgnoreCase) ? evaluatedFileName + ext : evaluatedFileName;
        }
    }
}
