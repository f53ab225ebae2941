/*
 * Runs one queued action: it loads the action record, logs a start event, marks the action in
 * progress and hands it to the subclass's DoInternalWork, then logs elapsed time and outcome. A
 * postponement request saves the postponement and propagates. An AggregateException is logged as a
 * cancellation and propagates. Every other exception is tracked, saved as a user error and ends in
 * HandleError marking the action failed. Subclasses share the Logger and CancellationToken set
 * here, and can override HandleError, HandleCancellation, GetActionName and GetClientContext.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.ActionsWebJob.ActionsCancellation;
using zenririx.SPNotifications.ActionsWebJob.Exceptions;
using zenririx.SPNotifications.Common.Actions;
using zenririx.SPNotifications.Common.Managers;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using Microsoft.SharePoint.Client;
using AppException = zenririx.SPApps.Common.ServerUtilities.Exceptions.AppException;
using System.Threading;
using ILogger = zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight.ILogger;
using Action = zenririx.SPNotifications.DataAccess.Entities.Action;

namespace zenririx.SPNotifications.ActionsWebJob.Actions
{
    /// <summary>
    /// Execute drives the subclass's DoInternalWork and sets CancellationToken before calling it.
    /// </summary>
    public abstract class BaseAction
    {
        /// <summary>
        /// Nothing here assigns it; when a subclass sets it, StopwatchStop takes its log info from
        /// it instead of building one from the action.
        /// </summary>
        protected ILogger Logger { get; set; }
        protected CancellationToken CancellationToken { get; set; }

        public abstract void DoInternalWork(UnitOfWork unitOfWork, Action action, bool wasFailed);

        public virtual void Execute(ActionInfo info)
        {
            CancellationToken = info.CancellationToken;

            // One UnitOfWork covers the in-progress mark, the subclass work and any user error
            // saved on failure; HandleError opens its own.
            using (var unitOfWork = new UnitOfWork())
            {
                var stopwatch = new Stopwatch();
                stopwatch.Start();
                // Loaded before the try, so a failure in this lookup is not caught by the handlers
                // below; StopwatchStop copes with a null action.
                var action = GetAction(unitOfWork, info.ActionId);

                try
                {
                    // A cancellation raised here is an OperationCanceledException, not an
                    // AggregateException, so it goes through the general handler and the action is
                    // marked failed.
                    CancellationToken.ThrowIfCancellationRequested();

                    var logInfo = ActionLogger.GetLogInfo(action, GetActionName());
                    logInfo.Properties[nameof(DateTime.Now)] = DateTime.Now.ToString(CultureInfo.InvariantCulture);
                    logInfo.Properties[nameof(ActionsCancellationManager.GetCount)] = ActionsCancellationManager.GetCount().ToString();
                    TelemetryLogger.TrackEvent("Started Action", logInfo);

                    // Work runs only when this lookup finds the row; otherwise nothing is marked
                    // and no finish event is logged. DoInternalWork receives the entity from
                    // GetActionForExecution, not this one.
                    var actionForExecution = unitOfWork.ActionsRepository.GetByID(info.ActionId);

                    if (actionForExecution != null)
                    {
                        unitOfWork.ActionsRepository.MarkInProgress(actionForExecution);
                        unitOfWork.Save();
                        DoInternalWork(unitOfWork, action, info.WasFailed);
                        StopwatchStop(stopwatch, action, unitOfWork);
                    }
                }
                catch (NeedPostponeActionException)
                {
                    // The postponement is saved before rethrowing, so callers get the exception
                    // with the action already postponed in storage.
                    unitOfWork.ActionsRepository.PostponeAction(info.ActionId);
                    unitOfWork.Save();
                    TelemetryLogger.TrackEvent("Postpone Action", ActionLogger.GetLogInfo(action, GetActionName()));
                    throw;
                }
                catch (AggregateException aggregateException)
                {
                    // Faults that surface through Task.Wait, such as in DeleteWebHookSubscription,
                    // arrive wrapped in AggregateException and are logged as a canceled action
                    // rather than saved as a user error.
                    StopwatchStop(stopwatch, action, unitOfWork, aggregateException);
                    HandleCancellation();
                    throw;
                }
                catch (Exception ex)
                {
                    StopwatchStop(stopwatch, action, unitOfWork, ex);
                    // Not rethrown: callers learn of the failure only through HandleError, which
                    // marks the action failed in a separate UnitOfWork.
                    HandleError(info.ActionId);
                }
            }
        }

        /// <summary>
        /// With no exception it logs success, and with an AggregateException it logs a
        /// cancellation. Any other exception is tracked and saved as a user error, even when action
        /// is null, in which case an empty TelemetryInfo is used.
        /// </summary>
        private void StopwatchStop(Stopwatch stopwatch, Action action, UnitOfWork unitOfWork, Exception ex = null)
        {
            stopwatch.Stop();
            TelemetryInfo logInfo = new TelemetryInfo();

            if (action != null)
            {
                logInfo = Logger != null ? Logger.GetLogInfo() : ActionLogger.GetLogInfo(action, GetActionName());
                // Reported in seconds, e.g. 2.5 for a run of 2500 ms.
                logInfo.Metrics["Time Elapsed"] = stopwatch.Elapsed.TotalSeconds;

                if (ex == null)
                {
                    TelemetryLogger.TrackEvent("Successfully Finished Action", logInfo);
                    return;
                }
                if (ex is AggregateException)
                {
                    TelemetryLogger.TrackEvent("Canceled Action", logInfo);
                    return;
                }
            }

            if (ex != null)
            {
                TelemetryLogger.TrackException(ex, logInfo);
                UserErrorWriter.SaveUserError(unitOfWork, ex.Message, logInfo);
            }
        }

        /// <summary>
        /// Passes the updated form values, keyed by int, to FormUpdateErrorReporter together with
        /// the current Logger and UnitOfWork.
        /// </summary>
        protected void LogUpdateListItem(Dictionary<int, System.Collections.Generic.IList<ListItemFormUpdateValue>> updatedListItemValues, UnitOfWork unitOfWork)
        {
            var formUpdateErrorReporter = new FormUpdateErrorReporter(Logger, unitOfWork);
            formUpdateErrorReporter.ReportFormUpdateErrors(updatedListItemValues);
        }

        /// <summary>
        /// Defaults to the runtime class name, which becomes the action name in every telemetry
        /// event above.
        /// </summary>
        public virtual string GetActionName()
        {
            return GetType().Name;
        }

        /// <summary>
        /// A fresh UnitOfWork saves the failed mark independently of the one used by the run.
        /// </summary>
        protected virtual void HandleError(int jobId)
        {
            using (var unitOfWork = new UnitOfWork())
            {
                unitOfWork.ActionsRepository.MarkAsFailed(jobId);
                unitOfWork.Save();
            }
        }

        protected virtual void HandleCancellation()
        {
        }

        public virtual ClientContext GetClientContext(IRetrievableConfiguration configuration)
        {
            return new ClientContextProvider(configuration, true).GetContext();
        }

        protected Action GetAction(UnitOfWork unitOfWork, int id)
        {
            return unitOfWork.ActionsRepository.GetActionForExecution(id);
        }
    }
}
