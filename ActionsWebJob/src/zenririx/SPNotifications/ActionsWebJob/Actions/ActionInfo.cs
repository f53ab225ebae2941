/*
 * Carries an action's id, its earlier failed-or-in-progress state and its cancellation token to a
 * handler.
 */
using System.Threading;

namespace zenririx.SPNotifications.ActionsWebJob.Actions
{
    public class ActionInfo
    {
        public int ActionId { get; set; }

        public bool WasFailed { get; set; }

        public CancellationToken CancellationToken { get; set; }
    }
}
