/*
 * Holds the unevaluated Name and Value expression strings of a set-variable step, read from JSON.
 * It creates the matching SetVariableAction executor and adds both strings to the list of
 * expressions whose results the executor later receives.
 */
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.SetVariable
{
    public class SetVariableActionData : BaseActionData
    {
        private string _name;
        private string _value;

        public SetVariableActionData()
        {
        }

        /// <summary>
        /// The JSON names "Name" and "Value" must stay equal to the keys SetVariableAction uses to
        /// look up the results.
        /// </summary>
        [JsonProperty("Name")] public string Name { get => _name; set => _name = value; }

        [JsonProperty("Value")] public string Value { get => _value; set => _value = value; }

        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new SetVariableAction(this, runnerData);
        }

        /// <summary>
        /// The base models come first, then Name and then Value.
        /// </summary>
        public override List<ExpressionModel> GetExpressionModels()
        {
            List<ExpressionModel> expressionModels = base.GetExpressionModels();

            expressionModels.Add(new ExpressionModel(Name));
            expressionModels.Add(new ExpressionModel(Value));

            return expressionModels;
        }
    }
}
