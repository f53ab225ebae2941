/*
 * Keeps a process-wide registry that maps action IDs to their action type and a
 * CancellationTokenSource. A runner registers an action and gets its token, removes it when
 * finished, and CancelAction signals that token. Every dictionary access goes through one lock, so
 * counts and ID snapshots are consistent.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using zenririx.SPNotifications.DataAccess.Entities;

namespace zenririx.SPNotifications.ActionsWebJob.ActionsCancellation
{
    public static partial class ActionsCancellationManager
    {
        /// <summary>
        /// Pairs the action type, used by GetRunningActionIds, with the source whose token the
        /// running action watches.
        /// </summary>
        class CancellationEntry
        {
            public ActionType ActionType { get; set; }
            public CancellationTokenSource CancellationTokenSource { get; set; }
        }

        private static object _lockObject = new object();

        private static ConcurrentDictionary<int, CancellationEntry> _actionCancellations =
            new ConcurrentDictionary<int, CancellationEntry>();

        public static int GetCount()
        {
            lock (_lockObject)
            {
                return _actionCancellations.Count;
            }
        }

        /// <summary>
        /// Each call creates a new token source. An existing entry for the same ID is replaced, so
        /// CancelAction then reaches only the newest token, and a token handed out earlier can no
        /// longer be signalled through this class.
        /// </summary>
        public static CancellationToken AddActionCancellation(int actionId, ActionType actionType)
        {
            var actionCancellation = new CancellationEntry()
            {
                ActionType = actionType,
                CancellationTokenSource = new CancellationTokenSource()
            };

            lock (_lockObject)
            {
                _actionCancellations.AddOrUpdate(actionId, actionCancellation,
                    (id, existedActionId) => actionCancellation);
            }
            return actionCancellation.CancellationTokenSource.Token;
        }

        /// <summary>
        /// An ID that is not registered is ignored.
        /// </summary>
        public static void RemoveActionCancellation(int actionId)
        {
            lock (_lockObject)
            {
                _actionCancellations.TryRemove(actionId, out _);
            }
        }

        /// <summary>
        /// Returns a copy built inside the lock, so the caller can iterate it after the lock is
        /// released.
        /// </summary>
        public static List<int> GetRunningActionIds(ActionType actionType)
        {
            lock (_lockObject)
            {
                return _actionCancellations.Where(ac => ac.Value.ActionType == actionType)
                    .Select(ac => ac.Key)
                    .ToList();
            }
        }

        /// <summary>
        /// Returns null when the ID is not registered.
        /// </summary>
        private static CancellationTokenSource GetActionTokenSource(int actionId)
        {
            CancellationEntry actionTokenSource = null;
            lock (_lockObject)
            {
                _actionCancellations.TryGetValue(actionId, out actionTokenSource);
            }

            return actionTokenSource?.CancellationTokenSource;
        }

        /// <summary>
        /// Запрос на отмену процесса выполнения действия и его подзадач
        /// </summary>
        /// <param name="actionId">Идентификатор действия</param>
        /// <returns>true, если запрос на отмену создан, false - в ином случае</returns>
        public static bool CancelAction(int actionId)
        {
            // Cancel is called outside the lock. Calling this twice for the same ID returns true
            // and then false, because the second call sees IsCancellationRequested.
            var cancellationTokenSource = GetActionTokenSource(actionId);
            if (cancellationTokenSource != null && !cancellationTokenSource.IsCancellationRequested)
            {
                cancellationTokenSource.Cancel();
                return true;
            }
            return false;
        }
    }
}
