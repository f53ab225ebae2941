using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Common;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerUtilities;
using Newtonsoft.Json;
using System.Linq;
using System.IO;
using System.Linq.Expressions;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    public class GenerateExcelAction : BaseAction
    {
        protected GenerateExcelActionData ActionData { get; set; }
        protected ListActionDataManager ListActionDataManager { get; set; }

        public GenerateExcelAction(GenerateExcelActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            ActionData              = actionData;
            ListActionDataManager   = new ListActionDataManager(ExecutionContext.AppPrincialContext);
        }
	
        protected override async Task ExecuteActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            // With no evaluation results the action does nothing: no file is generated, saved or
            // reported as output.
            if(evaluationResults.Any())
            {
                // Overwrite default evaluations and replace with evaluations with corrected reference name
                var values = GetEvaluationResultModel(evaluationResults);
                    
                //generate Excel with the Template prefilled data
                using (var newFilestream = await new ExcelFileGenerator(ExecutionContext, ExpressionsValuesManager.ContextData, values).GenerateExcelAsync())
                {
                    //try saving the file
                    var saveResult = await SaveFileAsync(newFilestream, values);
                    
                    // Runs inside the using block so the generated stream is still open while the
                    // saved file's details are read.
                    SetOutputValues(saveResult.FolderLibraryRelativeUrl, saveResult.File);
                }
            }
        }

        protected override List<string> ProcessEvaluationActionDataProperties(BaseActionData actionData, PropertyInfo prop, JsonPropertyAttribute propAttr)
        {
            var evalValues = new List<string>();
            // Template, Data and Target are nested objects, so each JSON-tagged child is evaluated
            // separately and recorded under its own JSON name such as "FileName", as SaveFileAsync reads it.
            if(propAttr.PropertyName == "Template" || propAttr.PropertyName == "Data" || propAttr.PropertyName == "Target")
            {
                // Throws if the nested object is null, since GetType is called on it directly.
                var items = prop.GetValue(actionData);

                foreach(var complexProp in items.GetType().GetProperties())
                {
                    foreach(var coreProp in complexProp.GetCustomAttributes(true))
                    {
                        if(coreProp is JsonPropertyAttribute jsProp)
                        {
                            // A null child value stays null here and is passed on to
                            // PrepareValueAsString as is.
                            var value       = complexProp.GetValue(items)?.ToString();
                            var evalValue   = PrepareValueAsString(value);
                            evalValues.Add(evalValue);
                            
                            // Keeps dataActionProps in step with evalValues, one name per value,
                            // in the same order.
                            dataActionProps.Add(jsProp.PropertyName);
                        }
                    }
                }
                return evalValues;
            }

            return base.ProcessEvaluationActionDataProperties(actionData, prop, propAttr);
        }

        protected async Task<SaveFileResult> SaveFileAsync(Stream newFilestream, Dictionary<string, ExpressionEvaluationResult> values)
        {
            // Results are looked up by bare property name, such as "TargetLibraryUrl", so a
            // missing key throws KeyNotFoundException rather than yielding null.
            var listRelativeUrlEvaluatedValue   = values[nameof(ActionData.Target.TargetLibraryUrl)].EvaluationResult?.ToString();
            // A false ShouldOverwrite means a name clash renames the new file instead of replacing
            // the existing one.
            var conflictResolveType             = ActionData.Target.ShouldOverwrite ? ESaveFileConflictResolveType.Overwrite : ESaveFileConflictResolveType.Rename;
            var filenameEvaluatedValue          = values[nameof(ActionData.Target.FileName)].EvaluationResult?.ToString();
            var templatePathEvaluatedValue      = values[nameof(ActionData.Template.TemplateRelativePath)].EvaluationResult?.ToString();
            // Needs both the file name and the template path; a null evaluated file name throws in
            // EnsureTargetFileName.
            var fileName                        = EnsureTargetFileName(filenameEvaluatedValue, templatePathEvaluatedValue);
            var folderPath                      = values[nameof(ActionData.Target.Subfolder)].EvaluationResult?.ToString();

            // RootFolder is loaded along with the list, for the save that follows.
            var list = await ListActionDataManager.LoadListAsync(listRelativeUrlEvaluatedValue, StringEnum.GetStringValue(ListUrlType.CURRENT_SITE_URL_TYPE), new Expression<Func<List, object>>[] { q => q.RootFolder }, false);
            var data = new SaveFileData
            {
                List = list,
                FileStream = newFilestream,
                ConflictBehavior = conflictResolveType,
                FileName = fileName,
                FolderPath = folderPath
            };

            var saveFileResult = ListActionDataManager.SaveFileToLibrary(data);
            return saveFileResult;
        }

        private void SetOutputValues(string folderLibraryRelativeUrl, Microsoft.SharePoint.Client.File generatedFile)
        {
            var listItemFields      = generatedFile.ListItemAllFields;
            var generatedFileName   = generatedFile.Name;
            var itemServerRelativeUrl = generatedFile.ServerRelativeUrl;
            // The host part of the web URL, joined with the server-relative path, gives an
            // absolute file URL.
            var tenantRootUrl       = UrlUtility.GetHostUrl(ExecutionContext.WebUrl);
            var tenangFileUrl       = UrlUtility.CombineUrl(tenantRootUrl, itemServerRelativeUrl);
            // Joins the folder and the file name under a leading slash, then strips that first
            // character; for example, folder "Reports" and file "a.xlsx" give "Reports/a.xlsx".
            var relUrl              = UrlUtility.CombineUrl("/", UrlUtility.CombineUrl(folderLibraryRelativeUrl, generatedFileName)).Substring(1);
            
            // Setting output values that can be used by other actions or passed to subsequest request results
            var outputs = new GenerateExcelActionOutputs
            {
                ItemID                  = listItemFields.Id,
                FileName                = generatedFileName,
                Url                     = tenangFileUrl,
                ServerRelativeUrl       = itemServerRelativeUrl,
                LibraryRelativeUrl      = relUrl
            };
            SetOutput(outputs);
        }
        
        /// <summary>
        /// Ensures that the combined filename has an extension based on the template file path.
        /// Appends the template extension if the filename lacks one.
        /// </summary>
        /// <param name="evaluatedFileName">The filename (may not contain extension).</param>
        /// <param name="evaluatedTemplatePath">The path to the template file (contains the correct extension).</param>
        /// <returns>The guaranteed correctly named combined filename with extension.</returns>
        protected string EnsureTargetFileName(string evaluatedFileName, string evaluatedTemplatePath)
        {
            // Getting extension from template path
            var extension = Path.GetExtension(evaluatedTemplatePath).ToLower();
            
            // Check if filename has the same extension and if not - append it
            if (!evaluatedFileName.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
            {
                return evaluatedFileName + extension;
            }

            return evaluatedFileName;
        }
    }
}
