/*
 * Runs a list of steps in order, one run item at a time, skipping entries whose type is not
 * exactly "Action". Every item shares the runner's data object, which is checked for termination
 * before each item.
 */
using zenririx.SPApps.Common.ServerActions.Actions;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.ActionsRunner
{
    public class ExecuteActionsRunner
    {
        ExecuteActionsRunnerData data;

        public ExecuteActionsRunner(ExecuteActionsRunnerData runnerData)
        {
            this.Data = runnerData;
        }

        ExecuteActionsRunnerData Data
        {
            get
            {
                return this.data;
            }
            set
            {
                this.data = value;
            }
        }

        /// <summary>
        /// True once a step of this run has started.
        /// </summary>
        public bool ActionExecutionStarted => this.Data.ActionExecutionStarted;

        public async Task RunAsync(List<BaseActionData> actionsToExecute, string parentActionHistory = null)
        {
            //Limit execution just to Actions        
            var actionsToExecuteFiltered = actionsToExecute.Where(e => e.type == "Action").ToList();
            for (var i = 0; i < actionsToExecuteFiltered.Count; i++)
            {
                var actionData = actionsToExecuteFiltered[i];
                // A terminated flow runs no further steps.
                if (this.Data.IsFlowTerminated)
                {
                    break;
                }
                // Set just before an item runs, so it stays false when the list is empty, holds no
                // Action entries or the flow was already terminated.
                this.Data.ActionExecutionStarted = true;
                // Each item is awaited before the next starts; an exception from an item ends the
                // loop and propagates to the caller.
                await new ActionsRunItemFactory(this.Data).GetItemExecutor(actionData, parentActionHistory).RunAsync();
            }
        }
    }
}
