/*
 * Wraps BaseAction.Execute in a thread-count check and two passes. The first pass runs the action
 * on a pool thread inside a serializable CommittableTransaction set as Transaction.Current, while
 * the calling thread blocks on an AutoResetEvent that the pass always signals. If that pass threw
 * nothing, a second pass runs the action again outside that transaction. Unless HandleError was
 * hit and FailureCount is below ten, it then runs the TransactionCompleting hook and marks the
 * action completed. The handleError and event fields carry state between these steps, so one
 * instance must not run two actions at once.
 */
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.ActionsWebJob.Exceptions;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;

namespace zenririx.SPNotifications.ActionsWebJob.Actions
{
    public abstract  class BaseTransactionalAction : BaseAction, IDisposable
    {
        /// <summary>
        /// Runs with the second pass's UnitOfWork and action just before MakeCompleted, so its
        /// changes go out in the same Save; BaseDeleteAction uses it to drop locks.
        /// </summary>
        protected Action<UnitOfWork, global::zenririx.SPNotifications.DataAccess.Entities.Action> TransactionCompleting;
        /// <summary>
        /// Signalled by the pool thread however the first pass ends; Execute blocks on it.
        /// </summary>
        private readonly AutoResetEvent autoEvent;
        /// <summary>
        /// Cleared only at the start of Execute, so a HandleError in either pass holds back
        /// completion.
        /// </summary>
        private bool handleError;
        private string logMessage = string.Empty;

        protected BaseTransactionalAction()
        {
            autoEvent = new AutoResetEvent(false);
        }

        public override void Execute(ActionInfo info)
        {
            if (!IfCanExecute())
            {
                return;
            }

            // Turned false by any exception in the first pass, which skips the second pass.
            bool allowExecution = true;
            handleError = false;

            Task.Run(() =>
            {
                Transaction transaction = null;

                try
                {
                    // With AppConfig.TimeoutMinutes at 5 the timeout is 00:05:00. The transaction
                    // is disposed here without a Commit call, and a CommittableTransaction
                    // disposed uncommitted is rolled back.
                    transaction = new CommittableTransaction(new TransactionOptions
                    {
                        IsolationLevel = IsolationLevel.Serializable,
                        Timeout = new TimeSpan(hours: 0, minutes: AppConfig.TimeoutMinutes, seconds: 0)
                    });

                    // Transaction.Current is per thread, so it is set inside the task and cleared
                    // in finally before the thread goes back to the pool.
                    Transaction.Current = transaction;
                    base.Execute(info);
                }
                catch (NeedPostponeActionException)
                {
                    allowExecution = false;
                    // The rethrow ends only the task; Execute does not observe it and sees the
                    // failure through allowExecution.
                    throw;
                }
                catch (Exception ex)
                {
                    allowExecution = false;
                    TelemetryLogger.TrackException(ex, new Dictionary<string, string>
                    {
                        {"ActionId", info.ActionId.ToString()},
                        {"Additional Info", logMessage }
                    });
                    // Goes through the override, so handleError is set as well.
                    HandleError(info.ActionId);
                    throw;
                }
                finally
                {
                    Transaction.Current = null;
                    transaction?.Dispose();
                    autoEvent.Set();
                }
            });

            // Blocks until the first pass is over, so the second pass never overlaps it.
            autoEvent.WaitOne();

            try
            {
                using (var unitOfWork = new UnitOfWork())
                {
                    var action = GetAction(unitOfWork, info.ActionId);
                    if (action != null && allowExecution)
                    {
                        // A second full run: BaseAction.Execute loads the action again, marks it
                        // in progress and calls DoInternalWork once more.
                        base.Execute(info);
                        // A run with no HandleError completes. A run that hit HandleError
                        // completes only when FailureCount is 10 or more, so 10 completes and 9
                        // does not.
                        if (!handleError || action.FailureCount >= 10)
                        {
                            TransactionCompleting?.Invoke(unitOfWork, action);
                            unitOfWork.ActionsRepository.MakeCompleted(action);
                            unitOfWork.Save();
                        }
                    }
                }
            }
            catch (NeedPostponeActionException)
            {
                // BaseAction.Execute has already saved the postponement.
                return;
            }
            catch (Exception ex)
            {
                handleError = true;
                TelemetryLogger.TrackException(ex, new Dictionary<string, string>
                {
                    {"ActionId", info.ActionId.ToString()},
                    {"Additional Info", logMessage }
                });
                // Calls BaseAction.HandleError directly, so overrides such as BaseInitAction's are
                // not invoked; handleError was set just above.
                base.HandleError(info.ActionId);
            }
            finally
            {
                // Resets the event so the AutoResetEvent is not left signalled for the next reuse
                // of this instance.
                autoEvent.Reset();
            }
        }
        
        /// <summary>
        /// Records the failure for the completion check in Execute before marking the action
        /// failed.
        /// </summary>
        protected override void HandleError(int jobId)
        {
            handleError = true;
            base.HandleError(jobId);
        }
        
        /// <summary>
        /// Counts busy worker threads as the pool maximum minus the available ones: a maximum of
        /// 32767 with 32700 available gives 67 in use, allowed when 67 does not exceed
        /// AppConfig.MaxThreadsNumber. The values named maxWorkerThreads and
        /// maxCompletionPortThreads come from GetMinThreads and are only logged.
        /// </summary>
        private bool IfCanExecute()
        {
            int maxWorkerThreads, workerThreadsInUse, maxCompletionPortThreads, completionPortThreads;
            ThreadPool.GetMinThreads(out maxWorkerThreads, out maxCompletionPortThreads);
            ThreadPool.GetAvailableThreads(out workerThreadsInUse, out completionPortThreads);
            int allMaxThreadsNumber;
            int allMaxIoThreads;
            ThreadPool.GetMaxThreads(out allMaxThreadsNumber, out allMaxIoThreads);
            int threadsInUse = allMaxThreadsNumber - workerThreadsInUse;
            var maxThreadsNumber = AppConfig.MaxThreadsNumber;
            var result = threadsInUse <= maxThreadsNumber;
            
            if (!result)
            {
                TelemetryLogger.TrackEvent("Not enough Threads for Action To Be Started", new Dictionary<string, string>
                {
                    {nameof(allMaxThreadsNumber), allMaxThreadsNumber.ToString()},
                    {nameof(workerThreadsInUse), workerThreadsInUse.ToString()},
                    {nameof(maxWorkerThreads), maxWorkerThreads.ToString()},
                    {nameof(allMaxIoThreads), allMaxIoThreads.ToString()},
                    {nameof(completionPortThreads), completionPortThreads.ToString()},
                    {nameof(maxCompletionPortThreads), maxCompletionPortThreads.ToString()},
                    {nameof(maxThreadsNumber), maxThreadsNumber.ToString()}
                });
                return result;
            } 

            TelemetryLogger.TrackEvent("Enough Threads for Action To Be Started", new Dictionary<string, string>
            {
                {nameof(allMaxThreadsNumber), allMaxThreadsNumber.ToString()},
                {nameof(workerThreadsInUse), workerThreadsInUse.ToString()},
                {nameof(maxWorkerThreads), maxWorkerThreads.ToString()},
                {nameof(allMaxIoThreads), allMaxIoThreads.ToString()},
                {nameof(completionPortThreads), completionPortThreads.ToString()},
                {nameof(maxCompletionPortThreads), maxCompletionPortThreads.ToString()},
                {nameof(maxThreadsNumber), maxThreadsNumber.ToString()}
            });
            return result;
        }

        protected override void HandleCancellation()
        {

        }

        /// <summary>
        /// Releases the event; Execute cannot run on this instance afterwards.
        /// </summary>
        public void Dispose()
        { 
            autoEvent.Dispose();
        }
    }
}
