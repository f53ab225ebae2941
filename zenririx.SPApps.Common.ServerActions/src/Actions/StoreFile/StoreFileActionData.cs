/*
 * Carries the store-file action's settings read from JSON and creates StoreFileAction to run them.
 * Source, TargetFolder and FileName are appended to the base expression list, so they are
 * evaluated before execution. SourceType stays a raw string that the action parses itself.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.ServerActions.Actions.ListCommon;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.SPApps.Common.ServerActions.Actions.StoreFile
{
    public class StoreFileActionData : ListActionData
    {
        [JsonProperty("SourceType")]
        public string SourceType { get; set; }
        [JsonProperty("Source")]
        public string Source { get; set; }
        [JsonProperty("TargetFolder")]
        public string TargetFolder { get; set; }
        [JsonProperty("FileName")]
        public string FileName { get; set; }
        /// <summary>
        /// NameConflictBehavior is a number in the JSON, unlike the other settings here.
        /// </summary>
        [JsonProperty("NameConflictBehavior")]
        public int NameConflictBehavior { get; set; }

        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new StoreFileAction(this, runnerData);
        }
        public override List<ExpressionModel> GetExpressionModels()
        {
            var expressionData = base.GetExpressionModels();
            expressionData.Add(new ExpressionModel(Source));
            expressionData.Add(new ExpressionModel(TargetFolder));
            expressionData.Add(new ExpressionModel(FileName));
            return expressionData;
        }
    }
}
