/*
 * Holds the unevaluated URL and JSON body expressions of a start-flow step, as read from JSON. It
 * creates the matching StartPowerAutomateFlowAction and adds both expressions for evaluation.
 */
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.StartPowerAutomateFlow
{
    internal class StartPowerAutomateFlowActionData : BaseActionData
    {
        private string _url;
        private string _jsonBody;

        public StartPowerAutomateFlowActionData()
        {
        }

        /// <summary>
        /// nameof makes the JSON name the property name, and the action's result lookup also uses
        /// nameof, so a rename changes both together.
        /// </summary>
        [JsonProperty(nameof(URL))] public string URL { get => _url; set => _url = value; }

        [JsonProperty(nameof(JSONBody))] public string JSONBody { get => _jsonBody; set => _jsonBody = value; }

        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new StartPowerAutomateFlowAction(this, runnerData);
        }

        /// <summary>
        /// The base models come first, then URL and then JSONBody.
        /// </summary>
        public override List<ExpressionModel> GetExpressionModels()
        {
            List<ExpressionModel> expressionModels = base.GetExpressionModels();

            expressionModels.Add(new ExpressionModel(URL));
            expressionModels.Add(new ExpressionModel(JSONBody));

            return expressionModels;
        }
    }
}
