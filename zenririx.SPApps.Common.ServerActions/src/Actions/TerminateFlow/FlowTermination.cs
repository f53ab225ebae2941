/*
 * Immutable pair of the status and message chosen when a flow is told to stop.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.TerminateFlow
{
    public class FlowTermination
    {
        public FlowTermination(TerminateFlowStatus status, string message)
        {
            Status = status;
            Message = message;
        }

        public TerminateFlowStatus Status { get; }

        public string Message { get; }
    }
}
