/*
 * Schedules a scheduled action as a Quartz cron job. It resets the action's failure state in the
 * database, removes any jobs already in the action's group, then builds a job and a cron trigger
 * and registers them. Job and trigger group names both end in the action id, which is how the
 * removal step finds the old jobs, so rescheduling replaces the schedule instead of adding a
 * second one. The stored cron expression has no seconds field and may use day-of-week values that
 * are rewritten before Quartz sees them.
 */
using Microsoft.SharePoint.Client;

using Quartz;

using Newtonsoft.Json;

using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.ScheduledActions;
using zenririx.SPNotifications.SAWebJob.Execution.Quartz;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

using zenririx.SPApps.Common.ServerUtilities.Extensions;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPApps.Common.ServerUtilities.Extensions.Context;

namespace zenririx.SPNotifications.SAWebJob.Actions
{
    public class AddScheduledAction : BaseScheduledAction
    {
        public AddScheduledAction(IScheduler scheduler)
            : base(scheduler)
        {
        }

        public override async Task DoInternalWorkAsync(UnitOfWork unitOfWork, ScheduledAction triggerAction)
        {
            ScheduledAction scheduledAction = triggerAction;
            scheduledAction.ArgumentNotNull("scheduledAction");

            // Update scheduled action: reset the failure count and the Disabled property
            scheduledAction.FailureCount = 0;
            scheduledAction.Disabled = false;

            // Clear 'Info' from previous attempts
            scheduledAction.Info = null;
            // Saved before scheduling, so the reset persists even if scheduling later throws.
            unitOfWork.Save();

            QuartzJobConfiguration jobConfiguration = CreateQuartzJobConfiguration(scheduledAction.Id, scheduledAction);
            // Removal must come before adding: job names come from the title, so an old job could
            // otherwise keep running beside the new one or clash with its name.
            await RemoveJobAsync(scheduledAction);
            await AddJobAsync(jobConfiguration, scheduledAction);
        }

        private async Task AddJobAsync(QuartzJobConfiguration jobConfiguration, ScheduledAction scheduledAction)
        {
            string modifiedCronExpression = ModifyCronExpression(scheduledAction.CronExpression);

            try
            {
                // RequestRecovery makes Quartz re-run the job if the scheduler stopped during a
                // run; the full configuration is stored as XML and the action id separately as a
                // string.
                IJobDetail job = JobBuilder.Create<QuartzJob>()
                                    .WithIdentity(jobConfiguration.JobName, jobConfiguration.JobGroupName)
                                    .RequestRecovery(true)
                                    .UsingJobData(Constants.QUARTZ_JOB_CONFIGURATION_ID_KEY, XmlSerializationHelper.SerializeToXml(jobConfiguration))
                                    .UsingJobData(nameof(QuartzJobConfiguration.TriggerActionId), jobConfiguration.TriggerActionId.ToString())
                                    .Build();

                // An empty time zone id falls back to UTC; an unknown id makes
                // FindSystemTimeZoneById throw, which ends in the catch below.
                TimeZoneInfo timeZone = string.IsNullOrEmpty(scheduledAction.TimeZoneId)
                    ? TimeZoneInfo.Utc
                    : TimeZoneInfo.FindSystemTimeZoneById(scheduledAction.TimeZoneId);

                ITrigger scheduledTrigger = TriggerBuilder.Create()
                                    .WithIdentity(jobConfiguration.TriggerName, jobConfiguration.TriggerGroupName)
                                    .WithCronSchedule(modifiedCronExpression, cronSchedule => cronSchedule.InTimeZone(timeZone))
                                    .Build();

                // Quartz stores the job and its trigger together and throws if a job with the same
                // name and group already exists.
                await Scheduler.ScheduleJob(job, scheduledTrigger);

                TelemetryLogger.TrackEvent(Constants.SA_SCHEDULE_EVENT_NAME, GetEventTelemetryProperties(jobConfiguration, modifiedCronExpression));
            }
            catch (Exception ex)
            {
                // Failures carry the same properties as the success event, including the rewritten
                // cron expression.
                TelemetryLogger.TrackException(ex, GetEventTelemetryProperties(jobConfiguration, modifiedCronExpression));

                throw ex;
            }
        }

        private async Task RemoveJobAsync(ScheduledAction scheduledAction)
        {
            try
            {
                // Only the action id is passed; GroupJobDeleter adds the group prefix, matching
                // JobGroupName built in CreateQuartzJobConfiguration.
                await new GroupJobDeleter(Scheduler).DeleteGroupJobsAsync(scheduledAction.Id.ToString());
            }
            catch (Exception ex)
            {
                TelemetryLogger.TrackException(ex, new Dictionary<string, string> { { Constants.SA_ID_PROPERTY, scheduledAction.Id.ToString() } });
                // Rethrown, so DoInternalWorkAsync stops before AddJobAsync runs.
                throw;
            }
        }

        #region Private methods

        private QuartzJobConfiguration CreateQuartzJobConfiguration(Guid scheduledActionId, ScheduledAction scheduledAction)
        {
            // Two actions with the same title still get distinct jobs, because the group names use
            // the action id.
            string name = scheduledAction.Title;

            var jobConfiguration = new QuartzJobConfiguration
            {
                TriggerActionId = scheduledActionId,
                JobName = Constants.QUARTZ_JOB_NAME_PREFIX + name,
                JobGroupName = Constants.QUARTZ_JOB_GROUP_NAME_PREFIX + scheduledActionId.ToString(),
                TriggerName = Constants.QUARTZ_TRIGGER_NAME_PREFIX + name,
                TriggerGroupName = Constants.QUARTZ_TRIGGER_GROUP_NAME_PREFIX + scheduledActionId.ToString()
            };

            return jobConfiguration;
        }

        /// <summary>
        /// Replaces the specific CronExpressions of Sharepoint to other more generic ones.
        /// 
        /// - L as day of week -> 6 (L as day of month is kept)
        /// </summary>
        private string ModifyCronExpression(string cronExpression)
        {
            // Quartz cron starts with a seconds field, which the stored expression lacks, so a "0"
            // is prefixed: "30 8 ? * 1" becomes "0 30 8 ? * 1", giving six fields.
            string modified = $"0 {cronExpression}";

            string[] cronArray = modified.Split(' ');

            // L is not supported. If the user selects the last day of the week he is not aware that this is Saturday. We will convert it to 6 which is more specific.
            if (cronArray.Length == 6 && cronArray[5] == Constants.CRONEXPRESSION_LAST_DAY)
            {
                cronArray[5] = "6";
                modified = string.Join(" ", cronArray);
            }
            // On day of month the 'L' is kept, as Quartz supports it there.
            else if (cronArray[3] == Constants.CRONEXPRESSION_LAST_DAY)
            {
                // Writes Quartz's own "L" in place of the marker constant.
                cronArray[3] = "L";
                modified = string.Join(" ", cronArray);
            }
            int parsedIndex;
            // Runs only when every comma- or dash-separated part of the day-of-week field is an
            // integer, so "?" or day names skip it. It also runs after the last-day rewrite above,
            // so that "6" becomes 7.
            if (cronArray.Length == 6 && cronArray[5].Split(new char[] { ',', '-' }).All(a => int.TryParse(a, out parsedIndex)))
            {
                string str = cronArray[5];
                int[] numArray = str.Split(new char[]
                {
                  ',',
                  '-'
                }).Select(a => int.Parse(a)).ToArray().Select(a => Convert.ToInt32(a)).ToArray();

                // The copy of the field is edited in place, so commas and dashes stay where they
                // were.
                System.Text.StringBuilder builder = new System.Text.StringBuilder(str);

                int index = 0;

                // Each number is taken to fill one character, with the separator after it, so
                // every zero-based number is replaced in place by its one-based Quartz day (7, like
                // 0, is Sunday). For "1,2-5" the positions 0, 2 and 4 get 2, 3 and 6.
                for (int i = 0; i < numArray.Length; i++)
                {
                    builder[index] = (numArray[i] % 7 + 1).ToString()[0];
                    index += 2;
                }

                // The rewritten field replaces index 5 and the expression is rejoined with single
                // spaces.
                cronArray[5] = builder.ToString();
                modified = string.Join(" ", cronArray);
            }

            return modified;
        }
                
        /// <summary>
        /// Shared by the success event and the exception log: a fixed history-log marker, the cron
        /// expression as sent to Quartz, and the job configuration as JSON.
        /// </summary>
        private Dictionary<string, string> GetEventTelemetryProperties(QuartzJobConfiguration jobConfiguration, string modifiedCronExpression)
        {
            return new Dictionary<string, string>
            {
                [Constants.HISTORY_LOG_ID_PROPERTY] = Constants.HISTORY_LOG_ID_SA,
                [Constants.CRON_EXPRESSION_PROPERTY] = modifiedCronExpression,
                [Constants.CONFIGURATION_QUARTZ_JOB_PROPERTY] = JsonConvert.SerializeObject(jobConfiguration),
            };
        }

        #endregion
    }
}
