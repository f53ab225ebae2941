/*
 * Stops a flow by recording a FlowTermination on the runner data shared with the rest of the run.
 * ExecuteActionAsync reads the evaluated Message and Status and converts the status text into a
 * TerminateFlowStatus. It stores the pair on the object returned by GetContainer, does no
 * asynchronous work and returns a completed task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.SPApps.Common.ServerActions.Actions.TerminateFlow
{
    public class TerminateFlowAction : BaseAction
    {

        private TerminateFlowActionData actionData;
        private readonly ExecuteActionsRunnerData runnerData;

        public TerminateFlowAction(TerminateFlowActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            ActionData = actionData;
            this.runnerData = runnerData;
        }

        protected TerminateFlowActionData ActionData
        {
            get => actionData;
            set => actionData = value;
        }

        private ExecuteActionsRunnerData GetContainer()
        {
            return runnerData;
        }

        protected override Task ExecuteActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            var evaluationResultModel = GetEvaluationResultModel(evaluationResults);
            // Results are looked up by property name, so the keys are "Message" and "Status".
            var message = evaluationResultModel[nameof(ActionData.Message)].EvaluationResult?.ToString();
            var status = evaluationResultModel[nameof(ActionData.Status)].EvaluationResult?.ToString();
            var evaluationGetContainer = GetContainer();
            // This assignment replaces any termination recorded earlier in the same runner data.
            evaluationGetContainer.FlowTermination = new FlowTermination(GetTerminateFlowStatus(status), message);
            return Task.CompletedTask;
        }
        protected override BaseActionData GetActionData()
        {
            return ActionData;
        }

        /// <summary>
        /// A blank status defaults to Success. Otherwise the trimmed text is compared with each
        /// enum name, ignoring case, so " success " gives Success. Any other text throws an
        /// exception that lists the allowed names.
        /// </summary>
        private static TerminateFlowStatus GetTerminateFlowStatus(string rawStatus)
        {
            if (string.IsNullOrWhiteSpace(rawStatus))
            {
                return TerminateFlowStatus.Success;
            }

            var trimmedStatus = rawStatus.Trim();
            foreach (TerminateFlowStatus status in Enum.GetValues(typeof(TerminateFlowStatus)))
            {
                if (string.Equals(status.ToString(), trimmedStatus, StringComparison.OrdinalIgnoreCase))
                {
                    return status;
                }
            }

            throw new Exception($"Invalid status value '{rawStatus}'. Allowed values are: " +
                                $"{string.Join(", ", Enum.GetNames(typeof(TerminateFlowStatus)))}.");
        }
    }
}
