/*
 * Runs one scheduled action by id inside its own unit of work, timing it and reporting the outcome
 * to telemetry. ExecuteAsync loads the action, hands it to the subclass's DoInternalWorkAsync and
 * then logs success. An exception from that work goes to HandleError, which logs it, counts the
 * failure, marks the action Failed and saves. One stopwatch is passed through these steps and is
 * stopped when the outcome is logged.
 */
using Quartz;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.ScheduledActions;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace zenririx.SPNotifications.SAWebJob.Actions
{
    public abstract class BaseScheduledAction
    {
        private readonly IScheduler scheduler;

        protected BaseScheduledAction(IScheduler scheduler)
        {
            this.scheduler = scheduler;
        }

        public IScheduler Scheduler => scheduler;

        /// <summary>
        /// Subclasses do the actual work here; ExecuteAsync only calls this with a loaded, non-null
        /// action, and any exception thrown here ends in HandleError.
        /// </summary>
        public abstract Task DoInternalWorkAsync(UnitOfWork unitOfWork, ScheduledAction triggerAction);

        protected ScheduledAction GetTriggerAction(UnitOfWork unitOfWork, Guid id) => unitOfWork.ScheduledActionsRepository.GetById(id);

        /// <summary>
        /// Stops the stopwatch first, so the elapsed time covers loading plus work. With an action
        /// and no exception it records an event holding the serialized action and elapsed seconds;
        /// otherwise it records the exception, carrying those properties only when the action is
        /// known.
        /// </summary>
        protected void LogExecutedInfo(Stopwatch stopwWatch, ScheduledAction triggerAction, UnitOfWork unitOfWork, Exception exception = null)
        {
            stopwWatch.Stop();
            var telemetryInfo = new TelemetryInfo();
            if (triggerAction != null)
            {
                telemetryInfo.Properties["action"] = JsonConvert.SerializeObject(triggerAction);
                telemetryInfo.Metrics["timeExecutions"] = stopwWatch.Elapsed.TotalSeconds;
                if (exception is null)
                {
                    TelemetryLogger.TrackEvent("SAWJ: ExecuteAction", telemetryInfo);
                    return;
                }
            }

            TelemetryLogger.TrackException(exception, telemetryInfo);
        }

        protected virtual void HandleError(UnitOfWork unitOfWork, ScheduledAction triggerAction, Stopwatch stopwWatch,
            Exception exception = null)
        {
            LogExecutedInfo(stopwWatch, triggerAction, unitOfWork, exception);

            // QuartzJob stops running an action once this count reaches 10 while its status is
            // Failed.
            triggerAction.FailureCount += 1;
            triggerAction.Status = DataAccess.Entities.ActionStatus.Failed;
            unitOfWork.Save();
        }


        public virtual async Task ExecuteAsync(Guid triggeringActionId)
        {
            using (var unitOfWork = new UnitOfWork())
            {
                var stopwWatch = new Stopwatch();
                stopwWatch.Start();
                // Loaded outside the try, so an error here escapes ExecuteAsync instead of
                // reaching HandleError; a null result makes the run do nothing, with no telemetry.
                var triggerAction = GetTriggerAction(unitOfWork, triggeringActionId);
                try
                {
                    if (triggerAction != null)
                    {
                        await DoInternalWorkAsync(unitOfWork, triggerAction);
                        LogExecutedInfo(stopwWatch, triggerAction, unitOfWork);
                    }
                }
                catch (Exception ex)
                {
                    HandleError(unitOfWork, triggerAction, stopwWatch, ex);
                }
            }
        }

    }
}
