using zenririx.SPApps.Common.ServerExpressions.ActionsStorages;

namespace zenririx.SPApps.Common.ServerExpressions
{
    /// <summary>
    /// State shared across action execution: variable storage, action outputs, and a test-run flag.
    /// </summary>
    public class ActionsExecutionContextData
    {
        /// <summary>
        /// The key the execution context data is shared under (ExpressionDataSource.SharedData),
        /// as the actions' ExpressionValuesManager stores it.
        /// </summary>
        public const string Key = nameof(ActionsExecutionContextData);

        public ActionsExecutionContextData()
        {

        }

        public IVariableStorage Variables { get; set; }

        public IActionsOutputStorage ActionsOutput { get; set; }

        public bool TestExecution { get; set; }
    }
}
