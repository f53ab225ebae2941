/*
 * Registers a scheduled action with a Quartz scheduler. The action's stored state is reset and
 * saved, any jobs already in its group are deleted, and a recoverable cron-triggered job is
 * scheduled that carries the action's job configuration as XML. Supporting types share one lazily
 * created scheduler for the process, delete a job group by name, and run actions on list items
 * while turning cancellation into an ExecutionCancelledException with a reason. Job groups are
 * keyed by the action id, so deleting that group before scheduling clears the earlier
 * registration.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Matchers;
using zenririx.SPApps.Common.ServerActions;
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPApps.Common.ServerActions.Models;
using zenririx.SPApps.Common.ServerUtilities.Extensions;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.Common.TriggeringActions.Cancellation;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.ScheduledActions;
using zenririx.SPNotifications.SAWebJob.Execution.Quartz;

internal sealed class SchedulerProvider
{
    /// <summary>
    /// Shared by every caller in the process; it is created once and then reused.
    /// </summary>
    private static IScheduler scheduler;
    private static readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

    public static async Task<IScheduler> GetSchedulerAsync(NameValueCollection configuration)
    {
        // The single-slot semaphore lets only one caller create the scheduler, so concurrent first
        // calls cannot build two instances.
        await semaphore.WaitAsync();
        try
        {
            if (scheduler == null)
            {
                scheduler = await new StdSchedulerFactory(configuration).GetScheduler();
                if (!scheduler.IsStarted)
                {
                    await scheduler.Start();
                }
            }
            else if (!scheduler.IsStarted)
            {
                await scheduler.Start();
            }
            return scheduler;
        }
        finally
        {
            semaphore.Release();
        }
    }

    /// <summary>
    /// Reads the shared field without the lock and dereferences it, so GetSchedulerAsync must have
    /// run first or this throws on a null scheduler.
    /// </summary>
    public static async Task<IScheduler> StartSchedulerAsync(bool startIfNeeded)
    {
        if (startIfNeeded && !scheduler.IsStarted)
        {
            await scheduler.Start();
        }
        return scheduler;
    }

    private static void LogException(string operationInfo, Exception exception)
    {
        TelemetryLogger.TrackException(exception, new Dictionary<string, string>
        {
            { "OperationInfo", operationInfo }
        });
    }
}

internal sealed class JobGroupDeleter
{
    private IScheduler scheduler;

    internal JobGroupDeleter(IScheduler scheduler)
    {
        this.scheduler = scheduler;
    }

    internal async Task<bool> DeleteJobsInGroupAsync(string groupName)
    {
        try
        {
            // Prefixes "Group." to match the JobGroupName that AddScheduledAction builds, so
            // passing an action id selects exactly that action's jobs.
            List<JobKey> jobKeys = (await scheduler.GetJobKeys(GroupMatcher<JobKey>.GroupEquals("Group." + groupName))).ToList();
            return await scheduler.DeleteJobs(jobKeys);
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }
}

internal sealed class CancellableItemExecutor : GenericActionsExecutor
{
    private readonly Guid configurationId;
    private readonly ConfigurationsCancellationChecker<Guid> cancellationChecker;

    public CancellableItemExecutor(Guid configurationId, ConfigurationsCancellationChecker<Guid> cancellationChecker, List<BaseActionData> actions, IActionHistoryLogger historyLogger, zenririx.SPApps.Common.ServerExpressions.PlaceHoldersContextsProvider placeHoldersContextsProvider, zenririx.CSOM.ColumnDataRetrievers.ColumnDataRetriversProvider columnDataRetriversProvider, zenririx.PartnerPortal.Connectors.ConnectorData.IConnectorDataProvider connectorDataProvider)
        : base(actions, historyLogger, placeHoldersContextsProvider, columnDataRetriversProvider, connectorDataProvider)
    {
        this.configurationId = configurationId;
        this.cancellationChecker = cancellationChecker;
        // With no checker the token is None and never signals, so cancellation is then never
        // observed.
        base.CancellationToken = cancellationChecker?.GetCancellationToken(configurationId) ?? System.Threading.CancellationToken.None;
    }

    protected override async Task<bool> ProceedItemExecutionAsync(Microsoft.SharePoint.Client.ListItem listItem, EvaluatePlaceholderModel evaluationModel)
    {
        // Checks before any work so an already cancelled configuration stops without touching the
        // item.
        ThrowIfCancelled(null);
        try
        {
            return await base.ProceedItemExecutionAsync(listItem, evaluationModel);
        }
        catch (OperationCanceledException) when (CancellationToken.IsCancellationRequested)
        {
            // Records the item id only when the base reports that a cancelled item's action had
            // started. If no reason is stored, the original exception is rethrown.
            ThrowIfCancelled(CancelledItemActionStarted ? listItem.Id : (int?)null);
            throw;
        }
    }

    private void ThrowIfCancelled(int? interruptedItemId)
    {
        ConfigurationCancellationReason? reason = cancellationChecker?.GetCancellationReason(configurationId);
        if (reason.HasValue)
        {
            throw new ExecutionCancelledException(StringTable.em(726085665), reason.Value)
            {
                InterruptedItemId = interruptedItemId
            };
        }
    }
}

namespace zenririx.SPNotifications.SAWebJob.Actions
{
    public class AddScheduledAction : BaseScheduledAction
    {
        public AddScheduledAction(IScheduler scheduler) : base(scheduler)
        {
        }

        public override async Task DoInternalWorkAsync(UnitOfWork unitOfWork, ScheduledAction triggerAction)
        {
            ScheduledAction scheduledAction = triggerAction;
            ArgumentGuardExtensions.ArgumentNotNull(scheduledAction, "TriggerAction");
            // Clears the failure count, the disabled flag and the info so that a re-added action
            // starts fresh.
            scheduledAction.FailureCount = 0;
            scheduledAction.Disabled = false;
            scheduledAction.Info = null;

            // Saves before scheduling, so the reset is stored even if building the job or trigger
            // throws.
            unitOfWork.Save();
            QuartzJobConfiguration jobConfiguration = CreateJobConfiguration(scheduledAction.Id, scheduledAction);
            // Removal must come before creation, because Quartz rejects a job whose key already
            // exists in the store.
            await RemoveJobsAsync(scheduledAction);
            await CreateJobAsync(jobConfiguration, scheduledAction);
        }

        private QuartzJobConfiguration CreateJobConfiguration(Guid actionId, ScheduledAction action)
        {
            string title = action.Title;

            QuartzJobConfiguration configuration = new QuartzJobConfiguration
            {
                TriggerActionId = actionId,
                JobName = "SPNAJob." + title
            };

            // The action id keeps group names unique per action, while the job and trigger names
            // rely on the title.
            configuration.JobGroupName = "Group." + actionId.ToString();
            configuration.TriggerName = "SPNATrigger." + title;
            configuration.TriggerGroupName = "Trigger." + actionId.ToString();
            return configuration;
        }

        private async Task CreateJobAsync(QuartzJobConfiguration jobConfiguration, ScheduledAction action)
        {
            string cronExpression = ConvertCronExpression(action.CronExpression);
            try
            {
                IJobDetail job = JobBuilder.Create<QuartzJob>()
                    .WithIdentity(jobConfiguration.JobName, jobConfiguration.JobGroupName)
                    .RequestRecovery(true)
                    .UsingJobData("DataObject", XmlHelper.SerializeToXml<QuartzJobConfiguration>(jobConfiguration))
                    .Build();
                // An empty time zone id means UTC. An unknown id makes FindSystemTimeZoneById
                // throw, and the catch below logs and rethrows that.
                TimeZoneInfo jobTimeZone = string.IsNullOrEmpty(action.TimeZoneId) ? TimeZoneInfo.Utc : TimeZoneInfo.FindSystemTimeZoneById(action.TimeZoneId);
                ITrigger trigger = TriggerBuilder.Create()
                    .WithIdentity(jobConfiguration.TriggerName, jobConfiguration.TriggerGroupName)
                    .WithCronSchedule(cronExpression, x => x.InTimeZone(jobTimeZone))
                    .Build();
                await Scheduler.ScheduleJob(job, trigger);
                TelemetryLogger.TrackEvent("Successfully created new job", CreateTelemetryProperties(jobConfiguration, cronExpression), null);
            }
            catch (Exception ex)
            {
                TelemetryLogger.TrackException(ex, CreateTelemetryProperties(jobConfiguration, cronExpression));
                throw ex;
            }
        }

        private async Task RemoveJobsAsync(ScheduledAction action)
        {
            JobGroupDeleter deleter = new JobGroupDeleter(Scheduler);
            await deleter.DeleteJobsInGroupAsync(action.Id.ToString());
        }

        private string ConvertCronExpression(string cronExpression)
        {
            string[] parts;
            string quartzExpression;
            int index;
            int position;
            string daysOfWeek;
            int[] days;
            StringBuilder builder;
            int parsedIndex;

            // Adds a seconds field of 0 in front, so a five-field cron such as "30 8 * * 1-5"
            // becomes the six fields Quartz expects.
            quartzExpression = "0 " + cronExpression;
            parts = quartzExpression.Split(' ');
            // Quartz needs "?" in either day-of-month or day-of-week. A day-of-week field equal to
            // the table string is replaced first, otherwise the day-of-month field is checked, and
            // the parts are rejoined with a table separator.
            if (parts.Length == 6 && parts[5] == StringTable.em(726086990))
            {
                parts[5] = "?";
                quartzExpression = string.Join(StringTable.em(726087038), parts);
            }
            else if (parts[3] == StringTable.em(726086990))
            {
                parts[3] = "?";
                quartzExpression = string.Join(StringTable.em(726087038), parts);
            }
            // Runs only when every comma- or dash-separated piece of day-of-week parses as an
            // integer or contains the table string.
            if (parts.Length == 6 && parts[5].Split(',', '-').All(part => int.TryParse(part, out parsedIndex) || part.Contains(StringTable.em(726086999))))
            {
                daysOfWeek = parts[5];
                // Maps cron day numbers, where 0 is Sunday, to Quartz numbers, where 1 is Sunday:
                // 0 becomes 1, 6 becomes 7 and 7 becomes 1. Values of 1000 or more are treated as
                // 0.
                days = daysOfWeek.Split(',', '-')
                    .Select(part => int.Parse(part))
                    .ToArray()
                    .Select(day => (day < 1000 ? day : 0) % 7 + 1)
                    .ToArray();

                builder = new StringBuilder(daysOfWeek);
                position = 0;
                // Overwrites one character at each even offset, which lines up with a field such
                // as "1-5" only when each day is a single character. "1-5" becomes "2-6", and
                // "0,6" becomes "1,7".
                for (index = 0; index < days.Length; index++)
                {
                    builder[position] = days[index].ToString()[0];
                    position += 2;
                }

                parts[5] = builder.ToString();
                quartzExpression = string.Join(StringTable.em(726087038), parts);
            }

            return quartzExpression;
        }

        /// <summary>
        /// Logs the Quartz form of the cron expression and the job configuration as JSON, for both
        /// success and failure events.
        /// </summary>
        private Dictionary<string, string> CreateTelemetryProperties(QuartzJobConfiguration jobConfiguration, string cronExpression)
            => new Dictionary<string, string>
        {
            { "OperationInfo", "CreateScheduledJob" },
            { "CronExpesion", cronExpression },
            { "DataObject", Newtonsoft.Json.JsonConvert.SerializeObject(jobConfiguration) }
        };
    }
}
