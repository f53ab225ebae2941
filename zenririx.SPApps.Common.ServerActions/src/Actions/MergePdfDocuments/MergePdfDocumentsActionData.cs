/*
 * Holds the merge action's configuration as read from JSON: the list of sources and the target
 * file name, on top of the inherited transfer settings.
 */
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.Common;
using zenririx.SPApps.Common.ServerActions.Common.ExcelImport;
using zenririx.SPApps.Common.ServerActions.DAPI;
using zenririx.SPApps.Common.ServerExpressions;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.MergePdfDocuments
{
    public class MergePdfDocumentsActionData : zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon.TransferActionData
    {
        private List<MergePdfDocumentsSourceData> sources;
        private string targetFileName;

        public MergePdfDocumentsActionData()
        {
        }

        /// <summary>
        /// Key under which the action looks up the evaluated conflict behaviour.
        /// </summary>
        public const string ConflictBehaviourProperty = "NameConflictBehavior";

        [JsonProperty("Sources")]
        public List<MergePdfDocumentsSourceData> Sources
        {
            get => this.sources;
            set => this.sources = value;
        }

        [JsonProperty("TargetFileName")]
        public string TargetFileName
        {
            get => this.targetFileName;
            set => this.targetFileName = value;
        }

        /// <summary>
        /// Adds the base expressions first, then two per source (its list URL and its item ids),
        /// then the target file name; with null Sources only the file name is added.
        /// </summary>
        public override List<ExpressionModel> GetExpressionModels()
        {
            List<ExpressionModel> expressionModels = base.GetExpressionModels();
            
            if (this.Sources != null)
            {
                foreach (var source in this.Sources)
                {
                    expressionModels.Add(new ExpressionModel(source.ListUrl));
                    expressionModels.Add(new ExpressionModel(source.ListItemIds));
                }
            }
            
            expressionModels.Add(new ExpressionModel(this.TargetFileName));

            return expressionModels;
        }

        /// <summary>
        /// Each call creates a new MergePdfDocumentsAction bound to this data and to the runner's
        /// data.
        /// </summary>
        public override BaseAction GetExecutor(ActionsRunner.ExecuteActionsRunnerData runnerData)
        {
            return new MergePdfDocumentsAction(this, runnerData);
        }
    }
}
