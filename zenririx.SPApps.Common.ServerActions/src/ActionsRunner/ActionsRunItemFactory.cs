/*
 * Maps an action's type to the run item that will execute it, handing each new item the same
 * runner data given at construction. Condition, foreach loop, terminate-flow and scope actions get
 * dedicated run item types, and every other action gets the base executor.
 */
using zenririx.SPApps.Common.ServerActions.Actions;

namespace zenririx.SPApps.Common.ServerActions.ActionsRunner
{
    /// <summary>
    /// Chooses the executor for an action, since control actions manage their own children.
    /// </summary>
    public class ActionsRunItemFactory
    {
        #region private members

        /// <summary>
        /// Set once in the constructor and passed, unchanged, to every run item this factory
        /// creates.
        /// </summary>
        ExecuteActionsRunnerData _runnerData;


        #endregion

        #region Constructors

        public ActionsRunItemFactory(ExecuteActionsRunnerData runnerData)
        {
            // No null check is made here, so a null runner data is passed on to each item.
            this.RunnerData = runnerData;
        }

        #endregion

        #region Properties

        private ExecuteActionsRunnerData RunnerData
        {
            get { return _runnerData; }
            set { _runnerData = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Only condition, loop and scope have their own executors; every other type, including
        /// branch and scope sections, uses the default executor.
        /// </summary>
        public ExecuteActionRunItem GetItemExecutor(BaseActionData actionData, string parentActionHistory = null)
        {

            ExecuteActionRunItem actionRunItem = null;
            // actionData must not be null, since its type is read before any executor exists.
            switch (actionData.GetActionType())
            {
                case ActionTypes.CONDITION:
                    actionRunItem = new ExecuteConditionRunItem(actionData, this.RunnerData, parentActionHistory);
                    break;

                case ActionTypes.LOOP_FOREACH:
                    actionRunItem = new ExecuteLoopForeachActionRunItem(actionData, this.RunnerData, parentActionHistory);
                    break;

                // Terminate-flow is matched here too, so it also gets its own executor.
                case ActionTypes.TERMINATE_FLOW:
                    actionRunItem = new ExecuteTerminateFlowRunItem(actionData, this.RunnerData, parentActionHistory);
                    break;

                case ActionTypes.SCOPE:
                    actionRunItem = new ExecuteScopeRunItem(actionData, this.RunnerData, parentActionHistory);
                    break;

                default:
                    // Any type not matched above ends up here, and parentActionHistory is passed
                    // through as given, null by default.
                    actionRunItem = new ExecuteActionRunItem(actionData, this.RunnerData, parentActionHistory);
                    break;
            }

            return actionRunItem;

        }

        #endregion
    }
}
