/*
 * Holds the generate-document settings, grouped into template, data source and target objects, and
 * registers their expression fields.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument
{
    using System.Collections.Generic;
    using ActionsRunner;
    using Newtonsoft.Json;
    using SPApps.Common.ServerExpressions;

    public class GenerateDocumentActionData : BaseActionData
    {
        [JsonProperty("Template")]
        public GenerateDocumentActionTemplateData Template { get; set; }

        [JsonProperty("Data")]
        public GenerateDocumentActionDataSourceData Data { get; set; }

        [JsonProperty("Target")]
        public GenerateDocumentActionTargetData Target { get; set; }

        /// <summary>
        /// Appends ten expressions after the base ones, in a fixed order. DataSourceType,
        /// TargetType, TemplateUrlType and ShouldOverwrite are not registered.
        /// </summary>
        public override List<ExpressionModel> GetExpressionModels()
        {
            var models = base.GetExpressionModels();
            models.Add(new ExpressionModel(this.Template.TemplateRelativePath));
            models.Add(new ExpressionModel(this.Data.ItemID));
            models.Add(new ExpressionModel(this.Data.ListName));
            models.Add(new ExpressionModel(this.Data.ListUrl));
            models.Add(new ExpressionModel(this.Data.Query));
            models.Add(new ExpressionModel(this.Data.View));
            models.Add(new ExpressionModel(this.Target.TargetLibraryName));
            models.Add(new ExpressionModel(this.Target.TargetLibraryUrl));
            models.Add(new ExpressionModel(this.Target.Subfolder));
            models.Add(new ExpressionModel(this.Target.FileName));
            return models;
        }

        /// <summary>
        /// Each call creates a new executor bound to this data.
        /// </summary>
        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new GenerateDocumentAction(this, runnerData);
        }
    }
}
