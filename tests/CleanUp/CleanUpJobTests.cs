/*
 * Integration tests that seed the notifications database, a SharePoint test site and the message
 * queue, call Functions.Run once, and then check what it deleted, queued, renewed or left alone.
 * Tests that touch SharePoint build a fresh site from Site and use a new tenant id, so their
 * configurations do not mix with other runs' rows. History rows are seeded under a random
 * triggered action id by AddOldHistory and read back through HistoryAttempts. Queued drains the
 * queue and decodes each message. The WebHookServers fixture provides the HTTP endpoints that the
 * subscription and renewal calls reach.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using Xunit;
using zenririx.Common.Queue.Managers.MSMQ;
using zenririx.Common.ServiceData.Diagnostics;
using zenririx.SPNotifications.CleanUpWebJob;
using zenririx.SPNotifications.CleanUpWebJob.Providers;
using zenririx.SPNotifications.Common.Managers;
using zenririx.SPNotifications.Common.Messages;
using zenririx.SPNotifications.Common.Subscriptions;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;
using zenririx.SPNotifications.DataAccess.Entities.History;
using zenririx.SPNotifications.WebJob.QueueMessages;
using zenririx.Tests.CSOM;
using zenririx.Tests.Notifications;
using Action = zenririx.SPNotifications.DataAccess.Entities.Action;
using Expression = zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression.CalculatedExpression;
using ExpressionAction = zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression.CalculatedExpressionAction;

namespace zenririx.Tests.CleanUp
{
    /// <summary>Functions.Run works on every table of the shared database: it runs alone, after the other tests.</summary>
    [CollectionDefinition("CleanUp", DisableParallelization = true)]
    public class CleanUpCollection { }

    /// <summary>
    /// Part 010's Functions.Run, as the CleanUpWebJob's timer calls it, on the PostgreSQL, SharePoint (its HTTP server:
    /// the webhook renewal) and queue stand-ins.
    /// </summary>
    [Collection("CleanUp")]
    public class CleanUpJobTests : IClassFixture<WebHookServers>
    {
        /// <summary>
        /// Totals has only Total and Score, so the expression's [[Bonus]] and the aggregation's
        /// "Sum" column name fields the target list does not have; Parts has Amount, the
        /// aggregation's source column.
        /// </summary>
        private const string Site = @"{ 'Webs': [ { 'Title': 'CleanUp', 'Lists': [
            { 'Title': 'Parts', 'Url': 'Lists/Parts', 'Fields': [ { 'InternalName': 'Amount', 'Type': 'Number' } ] },
            { 'Title': 'Totals', 'Url': 'Lists/Totals', 'Fields': [ { 'InternalName': 'Total', 'Type': 'Number' }, { 'InternalName': 'Score', 'Type': 'Number' } ] } ] } ] }";

        /// <summary>
        /// The servers parameter is not kept; asking for it makes xUnit start the fixture's servers
        /// before any test of the class runs.
        /// </summary>
        public CleanUpJobTests(WebHookServers servers) { }

        /// <summary>
        /// Loads only the list's Id, at the cost of one ExecuteQuery round trip per call.
        /// </summary>
        private static Guid ListId(ClientContext ctx, string title)
        {
            var list = ctx.Web.Lists.GetByTitle(title);
            ctx.Load(list, l => l.Id);
            ctx.ExecuteQuery();
            return list.Id;
        }

        /// <summary>
        /// DbSet.Add returns the entity it tracks, so callers can attach it to a link row; nothing
        /// is saved until the caller's SaveChanges. FinishTime is set to the creation time only for
        /// Completed actions and is null otherwise.
        /// </summary>
        private static Action AddAction(NotificationsContext db, ActionType type, ActionStatus status, int failures, DateTime created) =>
            db.Actions.Add(new Action { TenantId = Guid.NewGuid(), ActionType = type, Status = status, FailureCount = failures, Hash = Guid.NewGuid().ToString(),
                CreatedTime = created, FinishTime = status == ActionStatus.Completed ? created : (DateTime?)null });

        /// <summary>
        /// A fresh context reads what is in the database rather than entities another context
        /// tracks. Attempts come back sorted, so the expected arrays can be written in ascending
        /// order.
        /// </summary>
        private static int[] HistoryAttempts(int triggeredActionId)
        {
            using (var db = new NotificationsContext())
                return db.TAHistoryLogs.Where(l => l.TriggeredActionId == triggeredActionId).Select(l => l.AttemptNumber).OrderBy(n => n).ToArray();
        }

        /// <summary>
        /// Adds attempts 1 to attempts for one random triggered action id, all 40 days old and so
        /// older than the 30-day limit, and returns that id.
        /// </summary>
        private static int AddOldHistory(int attempts)
        {
            // Random.Next excludes its upper bound, so the id falls in 1000000 to int.MaxValue -
            // 1.
            var triggeredActionId = new Random().Next(1000000, int.MaxValue);
            using (var db = new NotificationsContext())
            {
                for (var attempt = 1; attempt <= attempts; attempt++)
                    db.TAHistoryLogs.Add(new TAHistoryLog { TriggeredActionId = triggeredActionId, AttemptNumber = attempt, ActionName = "Mail",
                        StartTime = DateTime.UtcNow.AddDays(-40), LogType = LogType.Completed });
                db.SaveChanges();
            }
            return triggeredActionId;
        }

        /// <summary>The messages Run queued: (action type, configuration id) of each.</summary>
        private static List<Tuple<ActionType, object>> Queued(MsmqQueueManager queue)
        {
            var messages = new List<Tuple<ActionType, object>>();
            // Stops at the first receive that waits a full second without a message, so the list
            // holds everything queued before then.
            for (var item = queue.Receive(TimeSpan.FromSeconds(1)); item != null; item = queue.Receive(TimeSpan.FromSeconds(1)))
            {
                // TypeNameHandling.All reads the $type names in the body back into concrete types;
                // without it the cast to NotificationsQueueMessage would fail.
                var message = (NotificationsQueueMessage)JsonConvert.DeserializeObject<zenririx.Common.Queue.QueueMessage.QueueMessage>(item.Body,
                    new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All });
                // The first value of MessageData is taken as the configuration id; Json.NET reads
                // JSON integers as long, which is why the asserts box a long.
                messages.Add(Tuple.Create(message.MessageHandler.Type, message.MessageData.Values.First()));
            }
            return messages;
        }

        /// <summary>
        /// One run: the expression whose action finished two days ago and which names a field its target list lost is
        /// deleted; the history older than 30 days keeps only each action's last two attempts; the webhook of an
        /// aggregation's source list that expires in three days is renewed on SharePoint and in its definition; the
        /// aggregation's action that failed ten times today, whose target column is gone, is disabled.
        /// </summary>
        [Fact]
        public void RunCleansRenewsAndRequeues()
        {
            var queue = new MsmqQueueManager(ConfigurationManager.AppSettings["QueueName"]);
            // Empties the queue of earlier messages, so Queued later sees only what this run adds.
            while (queue.Receive(TimeSpan.FromMilliseconds(300)) != null) { }
            var url = TestSite.Create(Site);
            var path = new Uri(url).AbsolutePath;
            var tenant = Guid.NewGuid();
            using (var ctx = new ClientContext(url))
            using (var db = new NotificationsContext())
            {
                Guid parts = ListId(ctx, "Parts"), totals = ListId(ctx, "Totals");
                // [[Bonus]] refers to no field of Totals, which makes this expression one that Run
                // should delete.
                var expression = new Expression { TenantId = tenant, WebUrl = url, TargetListUrl = path + "/Lists/Totals", TargetListId = totals,
                    TargetColumnName = "Total", Expression = "[[Score]] + [[Bonus]]" };
                db.CalculatedExpressions.Add(expression);
                // A completed action created two days ago; AddAction also sets its FinishTime to
                // that time.
                db.CalculatedExpressionActions.Add(new ExpressionAction { Expression = expression,
                    Action = AddAction(db, ActionType.RecalculateCalculatedExpression, ActionStatus.Completed, 0, DateTime.UtcNow.AddDays(-2)) });
                var changeLog = new ChangeLog { TenantId = tenant, ListId = parts, ListUrl = "Lists/Parts" };
                // TargetColumnName "Sum" is not a column of Totals, so the aggregation's target is
                // gone.
                var aggregation = new Aggregation { TenantId = tenant, WebUrl = url, SourceListUrl = path + "/Lists/Parts", SourceListId = parts,
                    TargetListUrl = path + "/Lists/Totals", TargetListId = totals, TargetColumnName = "Sum", SourceColumnName = "Amount", FunctionId = 1,
                    ChangeLog = changeLog, Function = new AggregationFunction { DisplayName = "Sum", SystemName = "Total", Order = 1 } };
                db.Aggregations.Add(aggregation);
                // Ten failures, created an hour ago.
                db.AggregationActions.Add(new AggregationAction { Aggregation = aggregation,
                    Action = AddAction(db, ActionType.RecalculateAggregation, ActionStatus.Failed, 10, DateTime.UtcNow.AddHours(-1)) });
                var state = Guid.NewGuid().ToString();
                // Subscribe creates the list webhook and writes its id into changeLog.WebHookId,
                // which the next call uses.
                Assert.True(new WebHooksSubscriber(aggregation, parts).Subscribe(changeLog, state));
                // Moves the subscription's expiry to three days ahead, to match the definition's
                // date below.
                new WebHookManager(ctx).UpdateListWebHookAsync(parts.ToString(), changeLog.WebHookId, "http://127.0.0.1:8391/hook/", state, DateTime.UtcNow.AddDays(3));
                // SourceId starts at 0 because the aggregation has no database id until the first
                // SaveChanges; it is set to the real id and saved again.
                var definition = db.WebHookActionDefinitions.Add(new WebHookActionDefinition { ActionType = ActionType.RecalculateAggregation, StateKey = state,
                    SourceId = 0, ExpirationDate = DateTime.Today.AddDays(3) });
                db.SaveChanges();
                definition.SourceId = aggregation.Id;
                db.SaveChanges();
                // Five attempts: after the run only the last two, 4 and 5, should remain.
                var history = AddOldHistory(5);

                // The StringWriter takes the run's log output, which the test does not read.
                Functions.Run(new StringWriter());

                Assert.Equal(new[] { 4, 5 }, HistoryAttempts(history));
                var queued = Queued(queue);
                // Ids are cast to long to match the boxed long that Queued yields, because Tuple
                // equality compares the boxed values.
                Assert.Contains(Tuple.Create(ActionType.DeleteCalculatedExpression, (object)(long)expression.Id), queued);
                Assert.Contains(Tuple.Create(ActionType.DisableAggregation, (object)(long)aggregation.Id), queued);
                // Reload replaces the tracked copy with the row that Run wrote.
                db.Entry(definition).Reload();
                // Single requires the list to still have exactly one webhook, so a renewal must
                // not add a second subscription.
                var subscription = new WebHookManager(ctx).GetListWebHooksAsync(parts.ToString()).Result.Value.Single();
                Assert.True(definition.ExpirationDate > DateTime.UtcNow.AddMonths(2));
                // Both dates are compared in UTC within one second, so the definition's recorded
                // expiry matches the one SharePoint holds.
                Assert.Equal(definition.ExpirationDate.Value.ToUniversalTime(), subscription.ExpirationDateTime.ToUniversalTime(), TimeSpan.FromSeconds(1));
            }
        }

        /// <summary>
        /// Two aggregations of one list share a webhook (one state key): the run renews it with the active one's
        /// definition and clears the disabled one's, which is not renewed with its sibling.
        /// </summary>
        [Fact]
        public void RenewingASharedWebhookLeavesTheDisabledSiblingCleared()
        {
            var url = TestSite.Create(Site);
            var path = new Uri(url).AbsolutePath;
            var tenant = Guid.NewGuid();
            using (var ctx = new ClientContext(url))
            using (var db = new NotificationsContext())
            {
                Guid parts = ListId(ctx, "Parts"), totals = ListId(ctx, "Totals");
                // Builds two aggregations that differ only in Disabled, each with its own
                // ChangeLog on the same Parts list.
                Aggregation New(bool disabled) => new Aggregation { TenantId = tenant, WebUrl = url, SourceListUrl = path + "/Lists/Parts", SourceListId = parts,
                    TargetListUrl = path + "/Lists/Totals", TargetListId = totals, TargetColumnName = "Total", SourceColumnName = "Amount", FunctionId = 1,
                    Disabled = disabled, ChangeLog = new ChangeLog { TenantId = tenant, ListId = parts, ListUrl = "Lists/Parts" } };
                Aggregation active = New(false), disabled = New(true);
                db.Aggregations.Add(active);
                db.Aggregations.Add(disabled);
                // Saving first assigns the aggregation ids that the definitions below use as
                // SourceId.
                db.SaveChanges();
                var state = Guid.NewGuid().ToString();
                // Only the active aggregation subscribes; the disabled one gets the same webhook
                // through the copied id below.
                Assert.True(new WebHooksSubscriber(active, parts).Subscribe(active.ChangeLog, state));
                disabled.ChangeLog.WebHookId = active.ChangeLog.WebHookId;
                // ToList forces the lazy Select to run now, so both definitions are added once
                // before SaveChanges. Without it no definition would be added, and each later
                // enumeration would add them again.
                var definitions = new[] { active, disabled }.Select(a => db.WebHookActionDefinitions.Add(new WebHookActionDefinition { ActionType = ActionType.RecalculateAggregation,
                    StateKey = state, SourceId = a.Id, ExpirationDate = DateTime.Today.AddDays(3) })).ToList();
                db.SaveChanges();

                Functions.Run(new StringWriter());

                definitions.ForEach(d => db.Entry(d).Reload());
                Assert.True(definitions[0].ExpirationDate > DateTime.UtcNow.AddMonths(2));
                // The disabled aggregation's definition ends with a null ExpirationDate, not the
                // renewed date.
                Assert.Null(definitions[1].ExpirationDate);
            }
        }

        /// <summary>While another run holds the database app lock, Run leaves everything as it is.</summary>
        [Fact]
        public void ConcurrentRunFindsTheAppLockTakenAndDoesNothing()
        {
            var history = AddOldHistory(5);
            // Holds the lock under the same application name that Run uses; disposing the handle
            // at the end of the using block releases it.
            using (DatabaseAppLock.TryAcquire(DataAccessConstants.CleanUpWebJobAppName))
            {
                Functions.Run(new StringWriter());
            }
            // All five attempts remain, so the run removed nothing while the lock was held.
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, HistoryAttempts(history));
            // Left, they would share the next run's delete batches (the project's SQL deletes by TOP batch).
            using (var db = new NotificationsContext())
            {
                db.TAHistoryLogs.RemoveRange(db.TAHistoryLogs.Where(l => l.TriggeredActionId == history));
                db.SaveChanges();
            }
        }

        /// <summary>NightTimeRangeProvider: a time is night inside a "start-end" range of NightTimeRange, not before its start.</summary>
        [Fact]
        public void NightTimeIsOnlyTheTimeInsideARange()
        {
            var now = DateTime.Now.TimeOfDay;
            // A range that starts an hour from now does not contain the current time.
            Assert.False(IsNightTimeWithRange(now + TimeSpan.FromHours(1), now + TimeSpan.FromHours(2)));
            // Midnight to an hour from now contains the current time.
            Assert.True(IsNightTimeWithRange(TimeSpan.Zero, now + TimeSpan.FromHours(1)));
        }

        private static bool IsNightTimeWithRange(TimeSpan start, TimeSpan end)
        {
            // The range is the one setting of a configuration file read by a domain of its own.
            var config = Path.GetTempFileName();
            // Writes NightTimeRange as the two TimeSpans joined by "-", for example
            // "00:00:00-15:30:00".
            System.IO.File.WriteAllText(config, "<configuration><appSettings><add key=\"NightTimeRange\" value=\"" + start + "-" + end + "\" /></appSettings></configuration>");
            // The new domain reads this file as its configuration, so ConfigurationManager there
            // sees only this range and not the test's App.config.
            var domain = AppDomain.CreateDomain("NightTime", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                // The callback captures no variables, so it can run in the other domain; the
                // result comes back as domain data under the "IsNightTime" key.
                domain.DoCallBack(() => AppDomain.CurrentDomain.SetData("IsNightTime", NightTimeRangeProvider.IsNightTime()));
                return (bool)domain.GetData("IsNightTime");
            }
            finally
            {
                // The domain is unloaded first; the file is deleted after that, in the finally
                // block, even when the check throws.
                AppDomain.Unload(domain);
                System.IO.File.Delete(config);
            }
        }
    }
}
