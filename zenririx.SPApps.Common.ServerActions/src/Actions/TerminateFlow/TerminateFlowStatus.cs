/*
 * Gives three outcome values with implicit numbers, so Success is 0.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.TerminateFlow
{
    public enum TerminateFlowStatus
    {
        Success, Warning, Failure
    }
}
