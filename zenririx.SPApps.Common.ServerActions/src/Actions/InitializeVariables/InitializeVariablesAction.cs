/*
 * Sets workflow variables from the action's "Variables" list. While properties are processed, each
 * entry contributes a key "Variables.<name>" and its prepared value expression. At execution, each
 * key looks up its evaluated result and passes it to ContextData.Variables.Init under the bare
 * name. Processing must therefore run before ExecuteActionAsync.
 */
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.InitializeVariables
{
    public class InitializeVariablesAction : BaseAction
    {
        /// <summary>
        /// Keys filled during property processing and read back at execution; if processing has not
        /// run, the list is empty and no variable is set.
        /// </summary>
        protected List<string> variablesActionProps = new List<string>();

        public InitializeVariablesAction(InitializeVariablesActionData actionData, ExecuteActionsRunnerData runnerData) 
            : base(actionData, runnerData)
        {
            ActionData = actionData;
        }

        protected InitializeVariablesActionData ActionData { get; set; }

        protected override Task ExecuteActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            var evaluationResultsModel = GetEvaluationResultModel(evaluationResults);

            foreach (string variableActionProp in variablesActionProps)
            {
                // Takes the text between the first and second dot: "Variables.total" gives
                // "total", and a name such as "a.b" yields only "a".
                string varName = variableActionProp.Split('.')[1];
                // Every key must have a result in the evaluation model, or its indexer throws.
                object varValue = evaluationResultsModel[variableActionProp].EvaluationResult;

                this.ContextData.Variables.Init(varName, varValue);
            }
            return Task.CompletedTask;
        }

        protected override BaseActionData GetActionData()
        {
            return ActionData;
        }

        protected override List<string> ProcessEvaluationActionDataProperties(BaseActionData actionData, PropertyInfo prop, JsonPropertyAttribute propAttr)
        {
            List<string> evalutationActionPropertiesResults = new List<string>();

            if (propAttr.PropertyName == "Variables")
            {
                // Each entry must be a JObject. A missing "VariableName" gives the key
                // "Variables.", while a missing "Value" throws at ToString.
                foreach (JObject variable in (List<object>)prop.GetValue(actionData))
                {
                    variablesActionProps.Add(propAttr.PropertyName + "." + variable["VariableName"]?.ToString());

                    var preparedValue = PrepareValueAsString(variable["Value"].ToString());

                    evalutationActionPropertiesResults.Add(preparedValue);
                }

                // Appends the variable keys to the base key list in the same order as the values
                // returned below.
                dataActionProps.AddRange(variablesActionProps);

                return evalutationActionPropertiesResults;
            }
            else
            {
                return base.ProcessEvaluationActionDataProperties(actionData, prop, propAttr);
            }
        }
    }
}
