/*
 * Serializable settings for the convert-to-PDF action, mapped from JSON property names.
 * GetExpressionModels extends the inherited transfer expressions with the list item id and target
 * file name so both get evaluated. GetExecutor pairs these settings with the runner data in a new
 * ConvertToPDFAction.
 */
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.ConvertToPDF
{
    public class ConvertToPDFActionData : TransferActionData
    {
        public ConvertToPDFActionData()
        {
            
        }

        [JsonProperty("ListItemId")]
        public string ListItemId { get; set; }

        /// <summary>
        /// Parsed into TargetType by the action; it is not added to the expression models, so it is
        /// used exactly as given.
        /// </summary>
        [JsonProperty("TargetType")]
        public string TargetType { get; set; } 

        [JsonProperty("TargetFileName")]
        public string TargetFileName { get; set; } 

        public override List<ExpressionModel> GetExpressionModels()
        {
            List<ExpressionModel> models = base.GetExpressionModels();

            models.Add(new ExpressionModel(this.ListItemId));
            models.Add(new ExpressionModel(this.TargetFileName));

            return models;
        }

        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new ConvertToPDFAction(this, runnerData);
        }
    }
}
