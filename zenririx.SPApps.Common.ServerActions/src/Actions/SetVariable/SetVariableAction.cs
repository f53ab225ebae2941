/*
 * Sets a workflow variable from two evaluated expressions: the Name result is turned into a string
 * and the Value result is kept as evaluated. The value is first published as the action's output
 * through SetVariableActionOutputs, then written into the run's shared ContextData.Variables under
 * that name. No asynchronous work happens, so a completed task is returned.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.SetVariable
{
    public class SetVariableAction : BaseAction
    {
        private SetVariableActionData _actionData;

        public SetVariableAction(SetVariableActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            ActionData = actionData;
        }

        protected SetVariableActionData ActionData { get => _actionData; set => _actionData = value; }

        protected override Task ExecuteActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            // Results are looked up by the data's JSON names "Name" and "Value" (under which
            // BaseAction records them).
            var resultModel = GetEvaluationResultModel(evaluationResults);

            // The null-conditional means a null Name result gives a null variable name, which is
            // passed on to SetValue unchanged.
            var variableName = resultModel["Name"].EvaluationResult?.ToString();
            // Value stays an object, so the type produced by evaluation (for example a number
            // rather than its text) reaches both the output and the variable.
            var variableValue = resultModel["Value"].EvaluationResult;

            SetVariableActionOutputs outputs = new SetVariableActionOutputs()
            {
                VariableValue = variableValue
            };

            SetOutput(outputs);

            ContextData.Variables.SetValue(variableName, variableValue);

            return Task.CompletedTask;
        }

        protected override BaseActionData GetActionData()
        {
            return ActionData;
        }
    }
}
