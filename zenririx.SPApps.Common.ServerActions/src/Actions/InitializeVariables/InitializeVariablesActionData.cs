/*
 * Holds the variable entries as raw objects. GetExpressionModels casts each entry to JObject and
 * adds its prepared "Value" through the same PrepareValueAsString call the action uses, so a null
 * list or a non-JObject entry throws.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.InitializeVariables
{
    public class InitializeVariablesActionData : BaseActionData
    {
        [JsonProperty("Variables")]
        public List<object> Variables { get; set; }

        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new InitializeVariablesAction(this, runnerData);
        }

        public override List<ExpressionModel> GetExpressionModels()
        {
            List<ExpressionModel> expressionModels = base.GetExpressionModels();

            this.Variables.ForEach(s =>
            {
                expressionModels.Add(new ExpressionModel(PrepareValueAsString(((JObject)s)["Value"].ToString())));
            });

            return expressionModels;
        }
    }
}
