/*
 * Output shape of SetVariableAction, carrying the evaluated value passed to SetOutput.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.SetVariable
{
    internal class SetVariableActionOutputs
    {
        private object _variableValue;

        public SetVariableActionOutputs()
        {
        }

        public object VariableValue { get => _variableValue; set => _variableValue = value; }
    }
}
