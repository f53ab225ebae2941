/*
 * Settings with nothing beyond the base; it only creates the action that publishes the HTTP
 * trigger's request data.
 */
using zenririx.SPApps.Common.ServerActions.ActionsRunner;

namespace zenririx.SPApps.Common.ServerActions.Actions.InitializeHttpTrigger
{
    public class InitializeHttpTriggerActionData : BaseActionData
    {
        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new InitializeHttpTriggerAction(this, runnerData);
        }
    }
}
