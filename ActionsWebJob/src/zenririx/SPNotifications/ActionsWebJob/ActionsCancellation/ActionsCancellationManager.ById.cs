/*
 * Keeps one cancellation token source per action id in a static map shared across threads. An
 * action can obtain a token, and the source can later be looked up by id.
 */
using System.Collections.Concurrent;
using System.Threading;

namespace zenririx.SPNotifications.ActionsWebJob.ActionsCancellation
{
    public static partial class ActionsCancellationManager
    {
        private static object locker = new object();

        private static ConcurrentDictionary<int, CancellationTokenSource> actionsCancellationTokens =
            new ConcurrentDictionary<int, CancellationTokenSource>();

        public static CancellationToken AddActionCancellation(int actionId)
        {
            var cts = new CancellationTokenSource();
            lock (locker)
            {
                // Registering an id again replaces the earlier source without cancelling or
                // disposing it here; the returned token belongs to the new one.
                actionsCancellationTokens.AddOrUpdate(actionId, cts, (id, cancellationTokenSource) => cts);
            }
            return cts.Token;
        }

        private static CancellationTokenSource GetActionCancellationTokenSource(int actionId)
        {
            CancellationTokenSource value = null;
            lock (locker)
            {
                // Returns null when the id was never registered.
                actionsCancellationTokens.TryGetValue(actionId, out value);
            }
            return value;
        }
    }
}
