/*
 * Holds the Message and Status settings of the terminate-flow action and creates
 * TerminateFlowAction to run them. Both settings are appended to the inherited expression list, so
 * the action reads their evaluated values.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.SPApps.Common.ServerActions.Actions.TerminateFlow
{
    public class TerminateFlowActionData : BaseActionData
    {
        [JsonProperty("Message")]
        public string Message { get; set; }
        /// <summary>
        /// Status is kept as text; the action matches it against the TerminateFlowStatus names.
        /// </summary>
        [JsonProperty("Status")]
        public string Status { get; set; }

        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new TerminateFlowAction(this, runnerData);
        }

        public override List<ExpressionModel> GetExpressionModels()
        {
            var expressionData = base.GetExpressionModels();
            expressionData.Add(new ExpressionModel(Message));
            expressionData.Add(new ExpressionModel(Status));
            return expressionData;
        }
    }
}
