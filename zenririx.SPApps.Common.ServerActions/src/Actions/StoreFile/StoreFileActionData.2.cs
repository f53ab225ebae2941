/*
 * Holds the store-file action's configuration as bound from JSON, with property names taken from
 * the shared InputData constants, and creates StoreFileAction for a run.
 */
using zenririx.SPApps.Common.ServerActions.Actions.ListCommon;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.StoreFile
{
    public class StoreFileActionData : ListActionData
    {
        [JsonProperty(InputData.SourceType)]
        public string SourceType { get; set; }

        [JsonProperty(InputData.Source)]
        public string Source { get; set; }

        [JsonProperty(InputData.TargetFolder)]
        public string TargetFolder { get; set; }

        [JsonProperty(InputData.FileName)]
        public string FileName { get; set; }

        /// <summary>
        /// Kept as an integer here, while the action reads the conflict behavior from the evaluated
        /// inputs as a string and parses it into an enum.
        /// </summary>
        [JsonProperty(InputData.NameConflictBehavior)]
        public int NameConflictBehavior { get; set; }


        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new StoreFileAction(this, runnerData);
        }

        /// <summary>
        /// Adds Source, TargetFolder and FileName to the base expressions; SourceType and
        /// NameConflictBehavior are not added to this list.
        /// </summary>
        public override List<ExpressionModel> GetExpressionModels()
        {
            var expressionModelList = base.GetExpressionModels();
            expressionModelList.Add(new ExpressionModel(Source));
            expressionModelList.Add(new ExpressionModel(TargetFolder));
            expressionModelList.Add(new ExpressionModel(FileName));

            return expressionModelList;
        }
    }
}
