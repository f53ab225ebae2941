/*
 * Watches a fixed set of configuration ids and cancels the token handed out for each once its run
 * state shows it missing, deleted, pending deletion or, when enabled, disabled. Each timer tick
 * snapshots the uncancelled ids, loads their run states through the supplied delegate inside a new
 * UnitOfWork, records a reason per id and cancels its token on the thread pool. The one-shot timer
 * is re-armed after each tick until every id is cancelled or the object is disposed. Callers poll
 * GetCancellationReason, whose first hit per id fires the optional callback; shared state sits
 * behind _sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Models;

namespace zenririx.SPNotifications.Common.TriggeringActions.Cancellation
{
    /// <summary>
    /// Periodically refreshes run states of given configurations and cancels
    /// execution tokens of configurations that are missing, deleted or marked
    /// for deletion (and, optionally, disabled or being disabled).
    /// </summary>
    /// <typeparam name="TKey">Key used to identify a configuration.</typeparam>
    public sealed class ConfigurationsCancellationChecker<TKey> : IDisposable
    {
        private readonly object _sync = new object();
        private readonly List<TKey> _configurationIds;
        private readonly Func<UnitOfWork, IEnumerable<TKey>, Dictionary<TKey, ConfigurationRunState>> _getRunStates;
        private readonly bool _cancelWhenDisabled;
        private readonly Action<TKey, ConfigurationCancellationReason> _onCancelled;
        /// <summary>
        /// One source per distinct id, built once in the constructor; ids outside that set never
        /// get a source.
        /// </summary>
        private readonly Dictionary<TKey, CancellationTokenSource> _cancellationTokenSources;
        /// <summary>
        /// Ids whose cancellation was recorded, with the reason; entries are added but never
        /// removed, so a cancellation is permanent.
        /// </summary>
        private readonly Dictionary<TKey, ConfigurationCancellationReason> _cancelledConfigurations = new Dictionary<TKey, ConfigurationCancellationReason>();
        /// <summary>
        /// Ids whose callback has already fired, so the callback runs at most once per id.
        /// </summary>
        private readonly HashSet<TKey> _notifiedConfigurations = new HashSet<TKey>();
        private readonly TimeSpan _checkInterval;
        private readonly Timer _timer;
        private bool _disposed;

        public ConfigurationsCancellationChecker(
            IEnumerable<TKey> configurationIds, 
            Func<UnitOfWork, IEnumerable<TKey>, Dictionary<TKey, ConfigurationRunState>> getRunStates, 
            bool cancelWhenDisabled = true, 
            Action<TKey, ConfigurationCancellationReason> onCancelled = null)
        {
            _configurationIds = configurationIds.Distinct().ToList();
            _getRunStates = getRunStates;
            _cancelWhenDisabled = cancelWhenDisabled;
            _onCancelled = onCancelled;
            _cancellationTokenSources = _configurationIds.ToDictionary(s => s, s => new CancellationTokenSource());
            // Clamps the configured interval to between one second and one day, e.g. 0 becomes 1
            // and 100000 becomes 86400.
            var intervalSeconds = Math.Min(Math.Max(1, AppConfig.Cancellation.CheckIntervalSeconds), 24 * 60 * 60);
            _checkInterval = TimeSpan.FromSeconds(intervalSeconds);
            // Created stopped and then armed one-shot, so a tick never overlaps the next; Check
            // re-arms it only after it finishes.
            _timer = new Timer(Check, null, Timeout.Infinite, Timeout.Infinite);
            //First check is scheduled one interval later
            _timer.Change(_checkInterval, Timeout.InfiniteTimeSpan);
        }

        public CancellationToken GetCancellationToken(TKey configurationId)
        {
            // An id not given to the constructor gets CancellationToken.None, which is never
            // cancelled.
            return _cancellationTokenSources.TryGetValue(configurationId, out var tokenSource)
                ? tokenSource.Token
                : CancellationToken.None;
        }

        public bool IsCancelled(TKey configurationId)
        {
            return GetCancellationReason(configurationId) != null;
        }

        public ConfigurationCancellationReason? GetCancellationReason(TKey configurationId)
        {
            var notifyForCancellation = false;
            ConfigurationCancellationReason reason;
            lock (_sync)
            {
                if (!_cancelledConfigurations.TryGetValue(configurationId, out reason))
                {
                    return null;
                }

                if (_onCancelled != null)
                {
                    // HashSet.Add returns true only for the first caller per id, so concurrent
                    // callers cannot both notify.
                    notifyForCancellation = _notifiedConfigurations.Add(configurationId);
                }
            }

            // The callback runs outside the lock so a slow callback does not block other callers;
            // its failures are logged and the reason is still returned.
            if (notifyForCancellation)
            {
                try
                {
                    _onCancelled(configurationId, reason);
                }
                catch (Exception exc)
                {
                    TelemetryLogger.TrackException(exc, new Dictionary<string, string>
                    {
                        {TelemetryLogger.EXC_SUMMARY_KEY, "Failed to mark configuration log as cancelled"},
                        {"ConfigurationId", configurationId.ToString()}
                    });
                }
            }

            return reason;
        }

        public void Dispose()
        {
            lock (_sync)
            {
                // Repeated Dispose calls return here, so the timer is disposed only once.
                if (_disposed) return;
                _disposed = true;
            }

            _timer.Dispose();
        }

        private void Check(object state)
        {
            try
            {
                CheckOnce();
            }
            catch (Exception exc)
            {
                //Cancellation checking is a best-effort watchdog - it must never crash the process
                TelemetryLogger.TrackException(exc, new Dictionary<string, string>
                {
                    {TelemetryLogger.EXC_SUMMARY_KEY, "Failed to refresh configurations run states"},
                    {"ConfigurationIds", string.Join(",", _configurationIds)}
                });
            }

            lock (_sync)
            {
                //Stop checking once everything is cancelled, otherwise schedule the next check
                if (!_disposed && _timer != null && _configurationIds.Any(s => !_cancelledConfigurations.ContainsKey(s)))
                {
                    _timer.Change(_checkInterval, Timeout.InfiniteTimeSpan);
                }
            }
        }

        private void CheckOnce()
        {
            List<TKey> ids;
            lock (_sync)
            {
                if (_disposed) return;
                // Snapshot taken under the lock so the data access below runs without holding it.
                ids = _configurationIds.Where(s => !_cancelledConfigurations.ContainsKey(s)).ToList();
            }

            if (ids.Count == 0) return;

            Dictionary<TKey, ConfigurationRunState> runStates;
            using (var unitOfWork = new UnitOfWork())
            {
                // Ids missing from the returned dictionary are treated as deleted by the reason
                // check below.
                runStates = _getRunStates(unitOfWork, ids);
            }

            foreach (var configurationId in ids)
            {
                var reason = GetCancellationReason(runStates, configurationId);
                if (reason == null) continue;

                lock (_sync)
                {
                    // If disposal happened mid-loop, the remaining ids are left unrecorded and
                    // uncancelled.
                    if (_disposed) return;
                    _cancelledConfigurations[configurationId] = reason.Value;
                }

                TelemetryLogger.TrackEvent("ConfigurationCancellationRequested", new Dictionary<string, string>
                {
                    {"ConfigurationId", configurationId.ToString()},
                    {"Reason", reason.Value.ToString()}
                });

                var tokenSource = _cancellationTokenSources[configurationId];
                // Cancel runs registered callbacks synchronously, so it is moved off the timer
                // thread to keep slow callbacks from delaying this loop.
                Task.Run(() => CancelTokenSource(tokenSource, configurationId));
            }
        }

        private ConfigurationCancellationReason? GetCancellationReason(Dictionary<TKey, ConfigurationRunState> runStates, TKey configurationId)
        {
            // Missing or deletion state is checked first, so a configuration both deleted and
            // disabled yields ChangedOrDeleted.
            if (!runStates.TryGetValue(configurationId, out var runState) || runState.IsDeleted || runState.NeedToDelete)
            {
                return ConfigurationCancellationReason.ChangedOrDeleted;
            }

            if (_cancelWhenDisabled && (runState.Disabled || runState.Disabling))
            {
                return ConfigurationCancellationReason.Disabled;
            }

            return null;
        }

        /// <summary>
        /// Logs instead of throwing, since this runs as a fire-and-forget task and any exception
        /// from token callbacks would otherwise go unobserved.
        /// </summary>
        private static void CancelTokenSource(CancellationTokenSource tokenSource, TKey configurationId)
        {
            try
            {
                tokenSource.Cancel();
            }
            catch (Exception exc)
            {
                TelemetryLogger.TrackException(exc, new Dictionary<string, string>
                {
                    {TelemetryLogger.EXC_SUMMARY_KEY, "Failed to cancel configuration execution"},
                    {"ConfigurationId", configurationId.ToString()}
                });
            }
        }
    }
}
