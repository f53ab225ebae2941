/*
 * Describes a generate-Excel action as three JSON sections (template, data source and target),
 * lists which of their string fields are evaluated as expressions, and creates the
 * GenerateExcelAction that runs it. That action evaluates these sections child by child and later
 * looks the results up by the child JSON names, such as "FileName".
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    public class GenerateExcelActionData : BaseActionData
    {
        [JsonProperty("Template")]  public GenerateExcelActionTemplateData  Template    { get; set; }
        [JsonProperty("Data")]      public GenerateExcelActionDataSourceData  Data    { get; set; }
        [JsonProperty("Target")]    public GenerateExcelActionTargetData    Target      { get; set; }

        public override List<ExpressionModel> GetExpressionModels()
        {
            // Base models come first, then one model per field below. Template, Data and Target
            // must all be set before this runs, since each is dereferenced without a null check.
            var expressionModels = base.GetExpressionModels();
            
            //Template field
            expressionModels.Add(new ExpressionModel(Template.TemplateRelativePath));
            
            //Data field
            expressionModels.Add(new ExpressionModel(Data.ItemID));
            expressionModels.Add(new ExpressionModel(Data.ListName));
            expressionModels.Add(new ExpressionModel(Data.ListUrl));
            expressionModels.Add(new ExpressionModel(Data.Query));
            expressionModels.Add(new ExpressionModel(Data.View));
            
            //Target data fields
            expressionModels.Add(new ExpressionModel(Target.TargetLibraryName));
            expressionModels.Add(new ExpressionModel(Target.TargetLibraryUrl));
            expressionModels.Add(new ExpressionModel(Target.Subfolder));
            expressionModels.Add(new ExpressionModel(Target.FileName));
            
            return expressionModels;
        }

        /// <summary>
        /// Each call creates a new executor bound to this data and the given runner data.
        /// </summary>
        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new GenerateExcelAction(this, runnerData);
        }
    }
}
