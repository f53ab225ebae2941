/*
 * Runs a terminate-flow action through the base implementation, then shows the FlowTermination
 * found in the shared run data on this item's log scope. A Warning status marks a warning and a
 * Failure status marks a failure. Any other status adds a custom message only when the termination
 * has one. Nothing is marked when execution wasn't allowed or no termination is recorded.
 */
using zenririx.SPApps.Common.ServerActions.Actions.TerminateFlow;
using zenririx.SPApps.Common.ServerActions.Actions;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.ActionsRunner
{
    public class ExecuteTerminateFlowRunItem : ExecuteActionRunItem
    {
        public ExecuteTerminateFlowRunItem(BaseActionData actionData, ExecuteActionsRunnerData runnerData, string parentActionHistory) : base(actionData, runnerData, parentActionHistory)
        {
        }
        public override async Task ExecuteAsync(bool executionAllowed)
        {
            await base.ExecuteAsync(executionAllowed);
            // Read only after the base run has completed.
            var flowTermination = this.runnerData.FlowTermination;
            if (executionAllowed && flowTermination != null)
            {
                switch(flowTermination.Status)
                {
                    case TerminateFlowStatus.Warning:
                        this.LogScope.MarkWarning(flowTermination.Message);
                        break;
                    case TerminateFlowStatus.Failure:
                        this.LogScope.MarkFailed(flowTermination.Message);
                        break;
                    default:
                        // A null or empty message leaves the log scope unchanged for non-warning,
                        // non-failure statuses.
                        if (!string.IsNullOrEmpty(flowTermination.Message))
                        {
                            this.LogScope.SetCustomMessage(e.qx(-1712619799) + flowTermination.Message);
                        }
                        break;
                }
            }
        }
    }
}
