namespace zenririx.SPNotifications.ActionsWebJob.Actions
{
    using System.Threading;

    /// <summary>
    /// Information about an action to execute.
    /// </summary>
    public class ActionInfo
    {
        /// <summary>
        /// Id of the action to run, with its failure flag and cancellation token.
        /// </summary>
        public int ActionId { get; set; }

        public bool WasFailed { get; set; }

        public CancellationToken CancellationToken { get; set; }
    }
}
