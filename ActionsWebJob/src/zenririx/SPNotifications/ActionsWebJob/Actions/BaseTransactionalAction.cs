using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.ActionsWebJob.Exceptions;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using Action = zenririx.SPNotifications.DataAccess.Entities.Action;

namespace zenririx.SPNotifications.ActionsWebJob.Actions
{
    /// <summary>
    /// Runs one action per Execute call, coordinated through the _performed wait handle.
    /// </summary>
    public abstract class BaseTransactionalAction : BaseAction, IDisposable
    {
        protected Action<UnitOfWork, Action> TransactionCompleting;
        private readonly AutoResetEvent _performed;
        // The end of the run, which the claim waits for: on _performed the claim could take back its own signal before
        // Execute's wait took it (Mono wakes either waiter), and Execute then waited for ever.
        private readonly ManualResetEventSlim _runEnded = new ManualResetEventSlim(false);
        private bool _actionWasFailed;
        private string _pollerId = string.Empty;

        protected BaseTransactionalAction()
        {
            _performed = new AutoResetEvent(false);
        }

        public override void Execute(ActionInfo info)
        {
            // Returns without running or recording anything when the worker thread limit is
            // exceeded.
            if (!CanProcessThreadOnce())
            {
                return;
            }

            bool isRunnable = true;
            _actionWasFailed = false;
            _runEnded.Reset();
            // The claim holds its thread for the whole run: a thread of its own, so the pool's queue cannot starve it.
            Task.Factory.StartNew(() => ActionCasted(info, ref isRunnable), TaskCreationOptions.LongRunning);

            // isRunnable is read only after this wait, so a change made through the ref in
            // ActionCasted is seen.
            _performed.WaitOne();

            try
            {
                using (var uof = new UnitOfWork())
                {
                    Action action = GetAction(uof, info.ActionId);
                    if (action != null && isRunnable)
                    {
                        base.Execute(info);

                        // A cancelled action is marked completed without running
                        // TransactionCompleting.
                        if (IsCancelled)
                        {
                            uof.ActionsRepository.MakeCompleted(action);
                            uof.Save();
                        }
                        else if (!_actionWasFailed || action.FailureCount >= 10)
                        {
                            TransactionCompleting?.Invoke(uof, action);

                            // MakeCompleted stops ACTION activity in DM
                            uof.ActionsRepository.MakeCompleted(action);
                            uof.Save();
                        }
                    }
                }
            }
            catch (NeedPostponeActionException)
            {
            }
            catch (Exception exception)
            {
                // Calls base.HandleError directly, so a subclass HandleError override does not run
                // for these exceptions.
                _actionWasFailed = true;
                TelemetryLogger.TrackException(exception, new Dictionary<string, string> { { "actionId", info.ActionId.ToString() }, { "pollerId", _pollerId } });
                base.HandleError(info.ActionId);
            }
            finally
            {
                // Always signals, whatever the outcome, so the claim is released.
                _runEnded.Set();
            }
        }

        protected override void HandleError(int jobId)
        {
            // Setting this flag skips the completion branch in Execute, so the action is not
            // completed.
            _actionWasFailed = true;
            base.HandleError(jobId);
        }

        /// <summary>
        /// Counts worker threads in use as max minus available. Example: max 32767 and available
        /// 32757 means 10 in use, which runs when MaxThreadsNumber is at least 10.
        /// </summary>
        private bool CanProcessThreadOnce()
        {
            int minNumberOfThreads, appMaxWorkerThreads;
            ThreadPool.GetMinThreads(out minNumberOfThreads, out int minNumberOfCompletionPortThreads);
            ThreadPool.GetAvailableThreads(out int availableWorkerThreads, out int availableCompletionPortThreads);
            ThreadPool.GetMaxThreads(out int maxWorkerThreads, out int maxCompletionPortThreads);

            int appThreadsUsed = maxWorkerThreads - availableWorkerThreads;
            appMaxWorkerThreads = AppConfig.MaxThreadsNumber;
            bool canProcess = appThreadsUsed <= appMaxWorkerThreads;

            if (!canProcess)
            {
                var info = new Dictionary<string, string>
                {
                    {"maxWorkerThreads", maxWorkerThreads.ToString() },
                    {"availableWorkerThreads", availableWorkerThreads.ToString() },
                    {"minNumberOfThreads", minNumberOfThreads.ToString() },
                    {"maxCompletionPortThreads", maxCompletionPortThreads.ToString() },
                    {"availableCompletionPortThreads", availableCompletionPortThreads.ToString() },
                    {"minNumberOfCompletionPortThreads", minNumberOfCompletionPortThreads.ToString() },
                    {"appMaxWorkerThreads", appMaxWorkerThreads.ToString() },
                };
                TelemetryLogger.TrackEvent("The process reached a number of used threads limit.", info);

                return canProcess;
            }

            {
                var info = new Dictionary<string, string>
                {
                    {"maxWorkerThreads", maxWorkerThreads.ToString() },
                    {"availableWorkerThreads", availableWorkerThreads.ToString() },
                    {"minNumberOfThreads", minNumberOfThreads.ToString() },
                    {"maxCompletionPortThreads", maxCompletionPortThreads.ToString() },
                    {"availableCompletionPortThreads", availableCompletionPortThreads.ToString() },
                    {"minNumberOfCompletionPortThreads", minNumberOfCompletionPortThreads.ToString() },
                    {"appMaxWorkerThreads", appMaxWorkerThreads.ToString() },
                };
                TelemetryLogger.TrackEvent("Running Action number of used threads", info);

                return canProcess;
            }
        }

        /// <summary>
        /// Left empty. Cancellation is handled only by the IsCancelled branch in Execute.
        /// </summary>
        protected override void HandleCancellation()
        {
            
        }

        public void Dispose()
        {
            _performed.Dispose();
            _runEnded.Dispose();
        }

        /// <summary>
        /// True once the action's cancellation was requested (ActionsCancellationManager.CancelAction).
        /// </summary>
        protected bool IsCancelled => CancellationToken.IsCancellationRequested;

        /// <summary>
        /// The action's claim while Execute runs it: on its own thread a serializable database transaction inserts a
        /// TransactionalLocks row for each of the action's lock keys (ActionClaimService and TransactionLockService read
        /// them uncommitted to skip actions whose locks are taken), signals Execute, and waits for Execute's signal at
        /// the end of its run (_runEnded), at most TimeoutMinutes. The rows are never committed: the transaction is rolled back then.
        /// A claim that fails clears isRunnable.
        /// </summary>
        private void ActionCasted(ActionInfo info, ref bool isRunnable)
        {
            NotificationsContext claim = null;
            System.Data.Entity.DbContextTransaction transaction = null;
            try
            {
                List<Lock> locks;
                using (var unitOfWork = new UnitOfWork())
                {
                    locks = GetAction(unitOfWork, info.ActionId)?.Locks.ToList() ?? new List<Lock>();
                }
                claim = new NotificationsContext();
                transaction = claim.Database.BeginTransaction(System.Data.IsolationLevel.Serializable);
                foreach (var @lock in locks)
                {
                    claim.TransactionLocks.Add(new TransactionalLock { LockKey = @lock.Key });
                }
                claim.SaveChanges();
            }
            catch (Exception ex)
            {
                isRunnable = false;
                TelemetryLogger.TrackException(ex, new Dictionary<string, string> { { "actionId", info.ActionId.ToString() }, { "pollerId", _pollerId } });
            }
            finally
            {
                _performed.Set();
            }

            if (isRunnable)
            {
                _runEnded.Wait(TimeSpan.FromMinutes(AppConfig.TimeoutMinutes));
            }
            transaction?.Rollback();
            claim?.Dispose();
        }
        
        private void BypassTransactionLog(string fieldName, object value)
        {
            typeof(TransactionManager).GetField(fieldName, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
        }
    }
}
