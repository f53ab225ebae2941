/*
 * Runs a condition action: it records the start, logs whether the condition came out yes or no,
 * and picks the IfYes or IfNo branch. When that branch holds actions, it runs them through a new
 * ExecuteActionsRunner that shares the same runner data.
 */
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPApps.Common.ServerActions.Actions.Condition;
using System;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.ActionsRunner {
    /// <summary>
    /// <para>Exec. Condition action class</para>
    /// </summary>
    public class ExecuteConditionRunItem : ExecuteActionRunItem {
        /// <summary>
        /// <para>Constructor</para>
        /// </summary>
        public ExecuteConditionRunItem(BaseActionData actionData, ExecuteActionsRunnerData runnerData, string parentActionHistory) : base(actionData, runnerData, parentActionHistory) {
        }

        /// <summary>
        /// <para>Execute action</para>
        /// </summary>
        public override async Task ExecuteAsync(bool executionAllowed) {
            HandleStarted(executionAllowed);
            // custom status
            LogScope.SetCustomMessage($"Condition evaluates {(executionAllowed ? "to 'yes'" : "to 'no'")}");
            var action = actionData as ConditionActionData;
            // executionAllowed serves as the condition result here, so true selects IfYes and
            // false selects IfNo. A null list fails the ?. check below just like an empty one.
            var actions = executionAllowed ? action.IfYes : action.IfNo;
            if (actions?.Count > 0) {
                var runner = new ExecuteActionsRunner(runnerData);
                var actionTitle = actionData.Title;
                await runner.RunAsync(actions, actionTitle);
                // Success is reported only after every branch action has finished.
                HandleSucceed(true);
            }
        }
    }
}
