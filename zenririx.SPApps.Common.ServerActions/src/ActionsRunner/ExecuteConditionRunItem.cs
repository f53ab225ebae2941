/*
 * Runs a condition action's branch. The executionAllowed flag passed by the caller serves as the
 * condition's outcome: true selects IfYes and false selects IfNo. The chosen list runs in a nested
 * runner that shares the same run data, and the item reports success once that branch finishes.
 */
using System.Threading.Tasks;
using zenririx.SPApps.Common.ServerActions.Actions.Condition;
using zenririx.SPApps.Common.ServerActions.Actions;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.ActionsRunner
{
    public class ExecuteConditionRunItem : ExecuteActionRunItem
    {
        public ExecuteConditionRunItem(BaseActionData actionData, ExecuteActionsRunnerData runnerData, string parentActionHistory) 
            : base(actionData, runnerData, parentActionHistory)
        { }
        public override async Task ExecuteAsync(bool executionAllowed)
        {
            this.HandleStarted(executionAllowed);
            // Records on the log scope which of the two outcomes was taken.
            LogScope.SetCustomMessage(string.Format(e.qx(-1712621279), executionAllowed ? e.qx(-1712621191) : e.qx(-1712621248)));
            ConditionActionData conditionActionData = this.actionData as ConditionActionData;
            List<BaseActionData> actionsToExecute = executionAllowed ? conditionActionData.IfYes : conditionActionData.IfNo;
            // A null or empty branch skips creating a runner, and the item still reports success.
            if (actionsToExecute != null && actionsToExecute.Count > 0)
            {
                ExecuteActionsRunner executeActionsRunner = new ExecuteActionsRunner(this.runnerData);
                var scopeName = this.actionData.Title;
                await executeActionsRunner.RunAsync(actionsToExecute, scopeName);
            }
            this.HandleSucceed(true);
        }
    }
}
