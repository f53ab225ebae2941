/*
 * Tests for the scheduled-action queue handler, run from end to end. Each test saves a
 * ScheduledAction row, serializes a message from ScheduledActionsMessageProvider with the queue's
 * serializer settings and passes that body to Functions.ProcessQueueMessage. It then checks the
 * Quartz jobs in the action's group and the stored row. One scheduler is shared through the class
 * fixture, so jobs are always looked up by action id. The last test fires the job itself, polls
 * the history log until the run finishes, and reads the target list through CSOM.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Matchers;
using Xunit;
using EntityFramework.DynamicFilters;
using zenririx.Common.Queue.Factories;
using zenririx.Common.ServiceData.Diagnostics;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.History;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.ScheduledActions;
using zenririx.SPNotifications.SAWebJob;
using zenririx.SPNotifications.SAWebJob.Providers;
using zenririx.SPNotifications.SAWebJob.QueueMessages;
using zenririx.Tests.CSOM;

namespace zenririx.Tests.ScheduledActions
{
    /// <summary>Part 003's scheduler, made by Functions.Init from the settings as SAWebJob starts it; shut down after the tests.</summary>
    public sealed class SchedulerFixture : IDisposable
    {
        public readonly IScheduler Scheduler;

        public SchedulerFixture()
        {
            Functions.Init().GetAwaiter().GetResult();
            // Single throws unless exactly one scheduler is registered after Init.
            Scheduler = new StdSchedulerFactory().GetAllSchedulers().GetAwaiter().GetResult().Single();
        }

        /// <summary>
        /// Shutdown(true) waits for running jobs to finish before returning.
        /// </summary>
        public void Dispose() => Scheduler.Shutdown(true).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Part 003's Functions.ProcessQueueMessage with the API's messages (ScheduledActionsMessageProvider) as the queue
    /// carries them, against the SQL Server and SharePoint stand-ins.
    /// </summary>
    public class ScheduledActionMessagesTests : IClassFixture<SchedulerFixture>
    {
        /// <summary>
        /// Items 1 and 3 have Status 'Open' and item 2 has 'Closed', so the Status filter selects A
        /// and C. The Log list starts empty and receives the entries the flow writes.
        /// </summary>
        private const string Site = @"{ 'Webs': [ { 'Title': 'Scheduled', 'Lists': [
    { 'Title': 'Tasks', 'Url': 'Lists/Tasks', 'Fields': [ { 'InternalName': 'Status', 'Type': 'Choice' } ], 'Items': [
        { 'Id': 1, 'Values': { 'Title': 'A', 'Status': 'Open' } }, { 'Id': 2, 'Values': { 'Title': 'B', 'Status': 'Closed' } },
        { 'Id': 3, 'Values': { 'Title': 'C', 'Status': 'Open' } } ] },
    { 'Title': 'Log', 'Url': 'Lists/Log' } ] } ] }";

        private readonly IScheduler _scheduler;

        public ScheduledActionMessagesTests(SchedulerFixture fixture)
        {
            _scheduler = fixture.Scheduler;
        }

        // A scheduled action as the API stores it: its filter XML-encoded, its flow one step.
        private static ScheduledAction Saved(string site, string cron, string flow = "{}", bool filtered = true)
        {
            var path = new Uri(site).AbsolutePath;
            // The filter is stored with its XML entity-encoded. In the flow, single quotes become
            // double quotes and {list} becomes the Log list's server-relative URL.
            var action = new ScheduledAction
            {
                Id = Guid.NewGuid(), Title = "Close open tasks", CronExpression = cron, CronHumanText = cron, StartDateTime = DateTime.UtcNow.AddHours(-1),
                Filter = !filtered ? null : "&lt;View&gt;&lt;Query&gt;&lt;Where&gt;&lt;Eq&gt;&lt;FieldRef Name='Status'/&gt;&lt;Value Type='Choice'&gt;Open&lt;/Value&gt;&lt;/Eq&gt;&lt;/Where&gt;&lt;/Query&gt;&lt;/View&gt;",
                SolutionId = Guid.NewGuid(), TenantId = Guid.NewGuid(), WebUrl = site, TargetListUrl = path + "/Lists/Tasks",
                CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow,
                ExecutingConfigurations = new List<ScheduledActionExecutingConfigurations>
                {
                    new ScheduledActionExecutingConfigurations { Title = "Log", Order = 0, ActionConfigurationInfo = flow.Replace('\'', '"').Replace("{list}", path + "/Lists/Log") }
                }
            };
            using (var context = new NotificationsContext())
            {
                context.ScheduledActions.Add(action);
                context.SaveChanges();
            }
            return action;
        }

        private static ScheduledAction Stored(Guid id)
        {
            using (var context = new NotificationsContext())
            {
                // deleted ones too (the context hides soft-deleted rows)
                context.DisableFilter("IsDeleted");
                // AsNoTracking on a fresh context reads the row as the handler left it in the
                // database.
                return context.ScheduledActions.AsNoTracking().Single(a => a.Id == id);
            }
        }

        // The body MsmqQueueManager.AddToQueue puts on the queue.
        private static Task Send(ScheduledActionsQueueMessage message) =>
            Functions.ProcessQueueMessage(JsonConvert.SerializeObject(message, QueueSerializerSettingsFactory.Create()));

        /// <summary>
        /// The handler files an action's jobs under the group "Group." followed by the action id.
        /// </summary>
        private async Task<List<JobKey>> JobsOf(Guid id) => (await _scheduler.GetJobKeys(GroupMatcher<JobKey>.GroupEquals("Group." + id))).ToList();

        [Theory]
        [InlineData(DeleteMethodType.Delete)]
        [InlineData(DeleteMethodType.SoftDelete)]
        [InlineData(DeleteMethodType.Disable)]
        public async Task AnAddMessageSchedulesTheActionsCronAndEachDeleteKindRemovesItsJob(DeleteMethodType kind)
        {
            var action = Saved("http://127.0.0.1:8089/sites/none", "15 10 * * ?");

            await Send(new ScheduledActionsMessageProvider(action).GetAddMessage());
            var job = Assert.Single(await JobsOf(action.Id));
            var trigger = Assert.IsAssignableFrom<ICronTrigger>(Assert.Single(await _scheduler.GetTriggersOfJob(job)));
            // The stored cron has five fields; the scheduled expression gains a leading seconds
            // field of 0.
            Assert.Equal("0 15 10 * * ?", trigger.CronExpressionString);
            Assert.Equal(action.Id.ToString(), (await _scheduler.GetJobDetail(job)).JobDataMap.GetString("TriggerActionId"));

            // Disable is the only kind that leaves NeedToDelete unset.
            if (kind != DeleteMethodType.Disable)
            {
                // as the API's DeleteEntity marks it before sending the message
                using (var unitOfWork = new UnitOfWork())
                {
                    unitOfWork.ScheduledActionsRepository.GetById(action.Id).NeedToDelete = true;
                    unitOfWork.Save();
                }
            }
            await Send(new ScheduledActionsMessageProvider(action).GetDeleteMessage(kind));

            Assert.Empty(await JobsOf(action.Id));
            var stored = Stored(action.Id);
            // Expected flags in order (NeedToDelete, IsDeleted, Disabled): Delete gives true,
            // true, false; SoftDelete gives false, true, false; Disable gives false, false, true.
            Assert.Equal(new[] { kind == DeleteMethodType.Delete, kind != DeleteMethodType.Disable, kind == DeleteMethodType.Disable },
                new[] { stored.NeedToDelete, stored.IsDeleted, stored.Disabled });
        }

        [Fact]
        public async Task AnAddMessageWhoseDataNamesATypeOutsideTheProgramIsRefused()
        {
            var action = Saved("http://127.0.0.1:8089/sites/none", "15 10 * * ?");
            // The message is parsed into a JObject so that a property can be added to MessageData
            // before sending.
            var body = JObject.Parse(JsonConvert.SerializeObject(new ScheduledActionsMessageProvider(action).GetAddMessage(), QueueSerializerSettingsFactory.Create()));
            ((JObject)body["MessageData"]).Add("Note", new JObject { ["$type"] = "System.Text.StringBuilder, mscorlib" });

            await Functions.ProcessQueueMessage(body.ToString());

            // A refused message schedules no job for the action.
            Assert.Empty(await JobsOf(action.Id));
        }

        /// <summary>
        /// The stored day of week counts Sunday as 0, and Quartz counts it as 1. So 0 becomes 1 and
        /// 1-5 becomes 2-6, while L in the day-of-month field is kept.
        /// </summary>
        [Theory]
        [InlineData("15 10 L * ?", "0 15 10 L * ?")] // the last day of each month
        [InlineData("15 10 ? * 0", "0 15 10 ? * 1")] // Sundays
        [InlineData("15 10 ? * 1-5", "0 15 10 ? * 2-6")] // Monday to Friday
        public async Task AnAddMessageSchedulesTheStoredDaysAsQuartzCountsThem(string cron, string scheduled)
        {
            var action = Saved("http://127.0.0.1:8089/sites/none", cron);

            await Send(new ScheduledActionsMessageProvider(action).GetAddMessage());
            var job = Assert.Single(await JobsOf(action.Id));
            var trigger = Assert.IsAssignableFrom<ICronTrigger>(Assert.Single(await _scheduler.GetTriggersOfJob(job)));
            Assert.Equal(scheduled, trigger.CronExpressionString);

            // The job is removed so that it does not stay in the shared scheduler.
            await Send(new ScheduledActionsMessageProvider(action).GetDeleteMessage(DeleteMethodType.Disable));
            Assert.Empty(await JobsOf(action.Id));
        }

        [Theory]
        [InlineData(true, "Closed A|Closed C")]
        [InlineData(false, "Closed A|Closed B|Closed C")] // no filter: every item
        public async Task WhenTheScheduleFiresTheFlowRunsOnTheItemsTheFilterSelectsAndTheRunIsInTheHistory(bool filtered, string logged)
        {
            var site = TestSite.Create(Site);
            // The flow adds one Log item for each selected item, titled "Closed " plus the item's
            // Title.
            var action = Saved(site, "0 3 * * ?", "{'ActionType':'ADD_LIST_ITEM','type':'Action','Title':'Log','ListUrl':'{list}','ListUrlType':'CURRENTSITE'," +
                "'ContentTypeId':'0x01','FieldsData':{'Title':'Closed {{Title}}'}}", filtered);
            await Send(new ScheduledActionsMessageProvider(action).GetAddMessage());

            // the schedule fires now
            await _scheduler.TriggerJob(Assert.Single(await JobsOf(action.Id)));
            SAHistoryLog run = null;
            // The loop polls up to 300 times, 100 ms apart, which is about 30 seconds. It stops
            // once the history row has a FinishTime.
            for (var i = 0; i < 300 && run?.FinishTime == null; i++)
            {
                await Task.Delay(100);
                using (var context = new NotificationsContext())
                    run = context.SAHistoryLogs.AsNoTracking().SingleOrDefault(h => h.ScheduledActionId == action.Id);
            }

            // The run is expected to be logged as not manual, even though TriggerJob started it.
            Assert.Equal(new object[] { LogType.Completed, false, ActionStatus.Completed }, new object[] { run?.LogType, run?.TriggeredManually, Stored(action.Id).Status });
            using (var ctx = new ClientContext(site))
            {
                // Titles are sorted before the comparison, so the order in which the items were
                // created does not matter.
                var items = ctx.Web.Lists.GetByTitle("Log").GetItems(new Microsoft.SharePoint.Client.CamlQuery { ViewXml = "<View Scope='RecursiveAll' />" });
                ctx.Load(items);
                ctx.ExecuteQuery();
                Assert.Equal(logged.Split('|'), items.ToList().Select(i => (string)i["Title"]).OrderBy(t => t));
            }
        }
    }
}
