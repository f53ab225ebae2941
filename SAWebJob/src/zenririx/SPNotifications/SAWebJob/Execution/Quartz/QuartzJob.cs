/*
 * Runs one scheduled action each time Quartz fires the job. Execute reads the action id from the
 * job data map, loads the action in a fresh unit of work and passes it through a chain of guards:
 * not started yet, marked for deletion, disabled, being disabled, failed too often, or already in
 * progress. Only an action that passes every guard is marked in progress and handed to
 * ScheduledActionRunner2. CheckAndLogIfTriggerIsFakeAsync logs a job's identifiers and asks
 * GroupJobDeleter to delete the jobs grouped under the action id, logging whether the job had a
 * trigger.
 */
using Newtonsoft.Json;
using Quartz;
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.ScheduledActions;
using System;
using System.Threading.Tasks;

namespace zenririx.SPNotifications.SAWebJob.Execution.Quartz
{
    public class QuartzJob : IJob
    {
        public async Task Execute(IJobExecutionContext context)
        {
            using (var unitOfWork = new UnitOfWork())
            {
                // The id is stored as text under the TriggerActionId key; a missing or malformed
                // value throws before any guard runs.
                var scheduledAction = unitOfWork.ScheduledActionsRepository.GetAction(Guid.Parse(context.JobDetail.JobDataMap[nameof(QuartzJobConfiguration.TriggerActionId)].ToString()));
                await ProcessScheduledActionAsync(context, scheduledAction, unitOfWork);
            }
        }

        private async Task ProcessScheduledActionAsync(IJobExecutionContext context, ScheduledAction scheduledAction, UnitOfWork unitOfWork)
        {
            // Firings before StartDateTime, compared in UTC, return silently with no telemetry.
            if (scheduledAction.StartDateTime > DateTime.UtcNow)
                return;
            if (scheduledAction.NeedToDelete)
            {
                // These skips are reported through TrackException, each tagged with the action id,
                // so they show up as exceptions in telemetry.
                TelemetryLogger.TrackException("Scheduled action is marked for deletion",
                    new System.Collections.Generic.Dictionary<string, string> { ["ActionID"] = scheduledAction.Id.ToString() });
                return;
            }
            if (scheduledAction.Disabled)
            {
                TelemetryLogger.TrackException("Scheduled action is disabled",
                new System.Collections.Generic.Dictionary<string, string> { ["ActionID"] = scheduledAction.Id.ToString() });
                return;
            }
            if (InfoModel.FromJson(scheduledAction.Info).Disabling)
            {
                TelemetryLogger.TrackException("Scheduled action is being disabled",
                new System.Collections.Generic.Dictionary<string, string> { ["ActionID"] = scheduledAction.Id.ToString() });
                return;
            }
            // Example: an action with FailureCount 10 and status Failed never runs again here;
            // with FailureCount 9, or with 10 failures and another status, it still runs.
            if (scheduledAction.Disabled || (scheduledAction.FailureCount >= 10 && scheduledAction.Status == ActionStatus.Failed))
                return;
            // An InProgress status blocks a normal firing; only a firing that Quartz flags as
            // recovering may continue past it.
            if (!context.Recovering && scheduledAction.Status == ActionStatus.InProgress)
                return;
            // Marked before the run starts, so an overlapping normal firing sees InProgress and
            // returns.
            unitOfWork.ScheduledActionsRepository.MarkInProgress(scheduledAction);
            ScheduledActionRunner2 schedulingBatch;
            schedulingBatch = new ScheduledActionRunner2(scheduledAction);
            await schedulingBatch.RunAsync(false);
        }

        private async Task CheckAndLogIfTriggerIsFakeAsync(IJobExecutionContext context, QuartzJobConfiguration quartzJobConfiguration)
        {
            var telemetryInfo = new TelemetryInfo();
            telemetryInfo.Properties["TriggerActionId"] = quartzJobConfiguration.TriggerActionId.ToString();
            telemetryInfo.Properties["JobName"] = quartzJobConfiguration.JobName;
            telemetryInfo.Properties["JobGroupName"] = quartzJobConfiguration.JobGroupName;
            telemetryInfo.Properties["TriggerGroupName"] = quartzJobConfiguration.TriggerGroupName;
            telemetryInfo.Properties["TriggerName"] = quartzJobConfiguration.TriggerName;

            try
            {
                TelemetryLogger.TrackEvent("CheckAndLogIfTriggerIsFake", telemetryInfo);
                // The action id is passed as the group name; a true result is logged as the job
                // having no trigger, false as a valid job.
                var triggerIsFake = await (new GroupJobDeleter(context.Scheduler)).DeleteGroupJobsAsync(quartzJobConfiguration.TriggerActionId.ToString());
                TelemetryLogger.TrackEvent(triggerIsFake ? "Job to delete do not have trigger" : "Job is valid", telemetryInfo);
            }
            catch (Exception ex)
            {
                // Errors from the logging and deletion calls are logged and swallowed rather than
                // rethrown.
                TelemetryLogger.TrackException(ex, telemetryInfo);
            }
        }

    }
}
