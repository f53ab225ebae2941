/*
 * Base for actions that unschedule a scheduled action. It deletes the Quartz jobs in the action's
 * group and, when the action is flagged for deletion, lets a derived class remove its stored
 * configuration. Jobs are removed first, so if that step throws, the configuration stays
 * untouched. Success and failure both go to telemetry, and failures are rethrown to the caller.
 */
using Newtonsoft.Json;

using Quartz;

using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.ScheduledActions;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace zenririx.SPNotifications.SAWebJob.Actions
{
    public abstract class BaseDeleteScheduledAction : BaseScheduledAction
    {
        public BaseDeleteScheduledAction(IScheduler scheduler)
            : base(scheduler)
    {
        }

        public async override Task DoInternalWorkAsync(UnitOfWork unitOfWork, ScheduledAction scheduledAction)
        {
            string actionId = scheduledAction.Id.ToString();

            try
            {
                await RemoveJobAsync(scheduledAction.Id);

                // Without NeedToDelete only the schedule is dropped and the stored action stays.
                if (scheduledAction.NeedToDelete)
                {
                    DeleteConfiguration(unitOfWork, scheduledAction);
                }

                // The whole action is serialized into the event, so its state at deletion is kept
                // in telemetry.
                TelemetryLogger.TrackEvent(Constants.SA_DELETE_EVENT_NAME, new Dictionary<string, string>
                {
                    [Constants.SA_ID_PROPERTY] = actionId,
                    [Constants.CONFIGURATION_QUARTZ_JOB_PROPERTY] = JsonConvert.SerializeObject(scheduledAction),
                });
            }
            catch (Exception ex)
            {
                // An exception from RemoveJobAsync is logged twice: once there and again here.
                TelemetryLogger.TrackException(ex, new Dictionary<string, string>
                {
                    [Constants.SA_ID_PROPERTY] = actionId,
                    [Constants.HISTORY_LOG_ID_PROPERTY] = "public async Task RemoveJob(ScheduledAction scheduledAction)" +
                        "{ bool jobsDeleted = await Scheduler.DeleteJobs(jobKeys) }" ,
                });

                throw;
            }
        }

        /// <summary>
        /// Protected, so derived classes can drop an action's jobs by id without running the rest
        /// of DoInternalWorkAsync.
        /// </summary>
        protected async Task RemoveJobAsync(Guid configurationId)
        {
            string configurationIdString = configurationId.ToString();

            try
            {
                await new GroupJobDeleter(Scheduler).DeleteGroupJobsAsync(configurationIdString);
            }
            catch (Exception ex)
            {
                TelemetryLogger.TrackException(ex, new Dictionary<string, string>
                {
                    [Constants.SA_ID_PROPERTY] = configurationIdString,
                    [Constants.HISTORY_LOG_ID_PROPERTY] = "await Scheduler.DeleteJobs(jobKeys)",
                });

                throw;
            }
        }

        /// <summary>
        /// Called only when NeedToDelete is set and after the jobs were deleted; gets the same unit
        /// of work the caller passed in.
        /// </summary>
        protected abstract void DeleteConfiguration(UnitOfWork unitOfWork, ScheduledAction scheduledAction);

    }
}
