using zenririx.SPApps.Common.ServerExpressions.ActionsStorages;

namespace zenririx.SPApps.Common.ServerExpressions
{
    /// <summary>
    /// State shared across action execution: variable storage, action outputs, and a test-run flag.
    /// </summary>
    public class ActionsExecutionContextData
    {
        public ActionsExecutionContextData()
        {

        }

        public IVariableStorage Variables { get; set; }

        public IActionsOutputStorage ActionsOutput { get; set; }

        public bool TestExecution { get; set; }
    }
}
