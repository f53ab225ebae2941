/*
 * Feeds Functions.ProcessQueueMessage the JSON bodies the queue carries, then reads what it stored
 * for this test's tenant. Configurations are saved first through Saved, and message providers
 * build messages from them. Body serializes each message with the queue's settings before it is
 * processed, and ActionsOfTenant reads the resulting actions with their locks. Traced captures
 * everything written to Trace during one run, so tests can assert on logged failures. Each test
 * uses a fresh tenant Guid, so rows from other tests or earlier runs never enter its assertions.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xunit;
using zenririx.Common.Queue.Factories;
using zenririx.Common.ServiceData.TriggeringActions.TriggeredActions;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;
using zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression;
using zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;
using zenririx.SPNotifications.WebJob;
using zenririx.SPNotifications.WebJob.QueueMessages;
using zenririx.SPNotifications.WebJob.QueueMessages.Providers;
using zenririx.SPNotifications.WebJob.QueueMessages.QueueMessageHandlers.WebHooks;
using Action = zenririx.SPNotifications.DataAccess.Entities.Action;

namespace zenririx.Tests.NotificationsJob
{
    /// <summary>
    /// Part 008's Functions.ProcessQueueMessage with message bodies as the queue carries them (JSON with type
    /// names), against the SQL Server stand-in. Each test has its own tenant.
    /// </summary>
    public class ProcessQueueMessageTests
    {
        /// <summary>
        /// Every saved configuration and every read is scoped to this Guid, which keeps tests that
        /// share one database apart.
        /// </summary>
        private readonly Guid _tenant = Guid.NewGuid();
        private const string Web = "http://127.0.0.1:8089/sites/contoso";

        /// <summary>
        /// Shared by every configuration, and lock ids are built from them: the aggregation's one
        /// lock is GenerateLockId(tenant, Source).
        /// </summary>
        private const string Source = "/sites/contoso/Lists/Source", Target = "/sites/contoso/Lists/Target";

        /// <summary>
        /// Adds one configuration in its own context and returns the same instance after
        /// SaveChanges, so the Id the messages refer to is the stored one.
        /// </summary>
        private static T Saved<T>(T configuration) where T : class
        {
            using (var context = new NotificationsContext())
            {
                context.Set<T>().Add(configuration);
                context.SaveChanges();
                return configuration;
            }
        }

        /// <summary>
        /// The aggregation also carries a new AggregationFunction, saved with it in the same
        /// SaveChanges.
        /// </summary>
        private Aggregation NewAggregation() => Saved(new Aggregation { TenantId = _tenant, WebUrl = Web, SourceListUrl = Source, SourceListId = Guid.NewGuid(),
            TargetListUrl = Target, TargetListId = Guid.NewGuid(), Function = new AggregationFunction { DisplayName = "Sum", SystemName = "SUM", Order = 1 } });
        private MetadataInheritance NewMetadata() => Saved(new MetadataInheritance { TenantId = _tenant, WebUrl = Web, SourceListUrl = Source,
            SourceListId = Guid.NewGuid(), TargetListUrl = Target, TargetListId = Guid.NewGuid() });
        private CalculatedExpression NewExpression() => Saved(new CalculatedExpression { TenantId = _tenant, WebUrl = Web, TargetListUrl = Target,
            TargetListId = Guid.NewGuid(), Expression = "[Title]" });
        private TriggeredAction NewTriggeredAction() => Saved(new TriggeredAction { TenantId = _tenant, WebUrl = Web, TargetListUrl = Target,
            TargetListId = Guid.NewGuid(), Title = "flow", Trigger = TriggerType.ItemAdded });

        // The body MsmqQueueManager.AddToQueue puts on the queue.
        private static string Body(NotificationsQueueMessage message) => JsonConvert.SerializeObject(message, QueueSerializerSettingsFactory.Create());

        /// <summary>
        /// Include loads each action's locks before the context is disposed, and ordering by Id
        /// lets the first test compare actions with the order its messages were sent in.
        /// </summary>
        private List<Action> ActionsOfTenant()
        {
            using (var context = new NotificationsContext())
                return context.Actions.Include(a => a.Locks).Where(a => a.TenantId == _tenant).OrderBy(a => a.Id).ToList();
        }

        /// <summary>
        /// Adds a listener writing into a StringWriter for one run and removes it in finally, so a
        /// failing run never leaves it attached to the process-wide Trace.Listeners. The run is
        /// awaited synchronously and the listener flushed before the text is read.
        /// </summary>
        private static string Traced(Func<Task> run)
        {
            var output = new StringWriter();
            var listener = new TextWriterTraceListener(output);
            Trace.Listeners.Add(listener);
            try { run().GetAwaiter().GetResult(); listener.Flush(); }
            finally { Trace.Listeners.Remove(listener); }
            return output.ToString();
        }

        [Fact]
        public async Task EachCalculationMessageAddsOneNotStartedActionLinkedToItsConfiguration()
        {
            var aggregation = NewAggregation();
            var metadata = NewMetadata();
            var expression = NewExpression();
            var triggered = NewTriggeredAction();
            // As the API's configuration managers and 004's DisableConfigurationActionRegistrator ask the providers.
            var messages = new[]
            {
                new AggregationMessageProvider(aggregation).GetInitMessage(),
                new MetadataMessageProvider(metadata).GetDeleteMessage(DeleteMethodType.Delete),
                new CalculatedExpressionsMessageProvider(expression).GetDeleteMessage(DeleteMethodType.DeleteAndUninstall),
                new MessageProvidersFactory<IInitCalculationInfo>().GetProvider(triggered).GetDeleteMessage(DeleteMethodType.Disable),
            };
            foreach (var message in messages)
            {
                await Functions.ProcessQueueMessage(Body(message));
                // A second message while the first action has not started adds nothing.
                await Functions.ProcessQueueMessage(Body(message));
            }

            var actions = ActionsOfTenant();
            // Four message kinds give four actions in send order, one per configuration, none of
            // them started.
            Assert.Equal(new[] { ActionType.InitAggregation, ActionType.DeleteMetadata, ActionType.SoftDeleteCalculatedExpression, ActionType.DisableTriggeredAction },
                actions.Select(a => a.ActionType).ToArray());
            Assert.All(actions, a => Assert.Equal(ActionStatus.NotStarted, a.Status));
            // An init aggregation action is known by its configuration Id and action type joined
            // by '#', e.g. "42#InitAggregation" for Id 42.
            Assert.Equal($"{aggregation.Id}#{ActionType.InitAggregation}", actions[0].Hash);
            // It holds exactly one lock, on the tenant and the source list.
            Assert.Equal(new[] { ActionIdentityProvider.GenerateLockId(_tenant, Source) }, actions[0].Locks.Select(l => l.Value));
            // Metadata inheritance waits for its source and its target list.
            Assert.Equal(2, actions[1].Locks.Count);
            using (var context = new NotificationsContext())
            {
                // Each configuration kind links to its action through its own join table.
                Assert.Equal(actions[0].Id, context.AggregationActions.Single(a => a.AggregationId == aggregation.Id).ActionId);
                Assert.Equal(actions[1].Id, context.MetadataInheritanceActions.Single(a => a.MetadataInheritanceId == metadata.Id).ActionId);
                Assert.Equal(actions[2].Id, context.CalculatedExpressionActions.Single(a => a.CalculatedExpressionId == expression.Id).ActionId);
                Assert.Equal(actions[3].Id, context.TriggeredActionAction.Single(a => a.TriggeredActionId == triggered.Id).ActionId);
                // Two messages were processed for the aggregation, so its count of actions to
                // execute is 2 even though only one action was added.
                Assert.Equal(2, context.Aggregations.Single(a => a.Id == aggregation.Id).ActionsToExecute);
            }
        }

        [Fact]
        public async Task WebHookDataQueuesTheRecalculationOfEachDefinitionOfItsClientState()
        {
            var aggregation = NewAggregation();
            var metadata = NewMetadata();
            var expression = NewExpression();
            var triggered = NewTriggeredAction();
            // The client state is the key a notification carries; all five definitions are
            // registered under it, so one notification reaches all of them.
            string clientState = Guid.NewGuid().ToString();
            using (var uow = new UnitOfWork())
            {
                // As the ActionsWebJob's init actions register them when they subscribe the lists.
                var definitions = uow.WebHookActionDefinitionRepository;
                // Each definition pairs the client state with an action type and a configuration
                // Id, expiring 90 days ahead; the metadata inheritance is registered twice, once
                // for each side.
                definitions.AddOrUpdate(clientState, ActionType.Aggregation, aggregation.Id, DateTime.UtcNow.AddDays(90));
                definitions.AddOrUpdate(clientState, ActionType.MetadataRecalculateSource, metadata.Id, DateTime.UtcNow.AddDays(90));
                definitions.AddOrUpdate(clientState, ActionType.MetadataRecalculateTarget, metadata.Id, DateTime.UtcNow.AddDays(90));
                definitions.AddOrUpdate(clientState, ActionType.Expression, expression.Id, DateTime.UtcNow.AddDays(90));
                definitions.AddOrUpdate(clientState, ActionType.WebHookActionTriggeredAction, triggered.Id, DateTime.UtcNow.AddDays(90));
                uow.Save();
            }

            // As the API's WebHooksController queues a SharePoint notification.
            await Functions.ProcessQueueMessage(Body(new NotificationsQueueMessage
            {
                MessageHandler = new WebHookDataMessageHandler(),
                MessageData = { ["ClientStateKey"] = clientState }
            }));

            // Five definitions give five actions, sorted by type because the order the handler
            // adds them in is not asserted.
            var actions = ActionsOfTenant();
            Assert.Equal(new[] { ActionType.RecalculateAggregation, ActionType.RecalculateMetadataSource, ActionType.RecalculateMetadataTarget,
                    ActionType.RecalculateCalculatedExpression, ActionType.RunTriggeredAction },
                actions.Select(a => a.ActionType).OrderBy(t => t).ToArray());
            // A triggered action runs once per list, whichever configuration's webhook came.
            Assert.Equal(ActionIdentityProvider.GenerateHashForRunTA(triggered.TargetListId, Web),
                actions.Single(a => a.ActionType == ActionType.RunTriggeredAction).Hash);
        }

        [Fact]
        public void AConfigurationOverItsActionsLimitIsReportedAndItsCountStartsAgain()
        {
            var aggregation = NewAggregation();
            using (var context = new NotificationsContext())
            {
                var stored = context.Aggregations.Single(a => a.Id == aggregation.Id);
                // A count of 300 with its time an hour back puts the aggregation over its limit
                // for the 30-minute period the log reports.
                stored.ActionsToExecute = 300;
                stored.ActionsToExecuteTime = DateTime.UtcNow.AddHours(-1).Ticks;
                context.SaveChanges();
            }

            // Only the trace output shows the limit being hit, so the run is wrapped in Traced.
            var log = Traced(() => Functions.ProcessQueueMessage(Body(new AggregationMessageProvider(aggregation).GetInitMessage())));

            Assert.Contains($"ActionsLimitPerConfigurationExceeded | TimePeriodInMinutes=30", log);
            Assert.Contains("AggregationId=" + aggregation.Id, log);
            // Reporting the excess resets the count to 0 instead of adding the new message to it.
            using (var context = new NotificationsContext())
                Assert.Equal(0, context.Aggregations.Single(a => a.Id == aggregation.Id).ActionsToExecute);
        }

        [Fact]
        public void EmptyMessagesAndMessagesThatFailedTenTimesAreLoggedAndDropped()
        {
            var aggregation = NewAggregation();
            var failed = new AggregationMessageProvider(aggregation).GetInitMessage();
            // ErrorsCount 10 marks a message that has already failed ten times, which the job
            // drops instead of running.
            failed.ErrorsCount = 10;

            var log = Traced(async () =>
            {
                // An empty body is no message and is logged as WrongMessageException.
                await Functions.ProcessQueueMessage("");
                await Functions.ProcessQueueMessage(Body(failed));
            });

            Assert.Contains("WrongMessageException", log);
            Assert.Contains("Message fails with more then 10 times", log);
            Assert.Contains("MessageFailed10TimesData=AggregationId: " + aggregation.Id, log);
            // Neither message adds an action.
            Assert.Empty(ActionsOfTenant());
        }
    }
}
