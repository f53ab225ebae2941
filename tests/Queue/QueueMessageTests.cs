/*
 * Sends messages through the broker with QueueMessageSender and reads them back with
 * MsmqQueueManager, deserializing each body with type names as the receiving jobs do.
 * RecordingHandler records every run in a static list, so a test can see which handlers ran and in
 * what order. Each test first drains its queue, so a leftover message cannot be received in place
 * of the one it sent.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xunit;
using zenririx.Common.Queue.Managers.MSMQ;
using zenririx.Common.Queue.QueueMessage;
using zenririx.SPNotifications.Common.Messages;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.WebJob.QueueMessages;
using zenririx.SPNotifications.WebJob.QueueMessages.QueueMessageHandlers;

namespace zenririx.Tests.Queue
{
    /// <summary>
    /// Messages go through the real broker (rabbitmq-server on 127.0.0.1, started by stubs/rabbitmq/start.sh).
    /// </summary>
    [Collection("NotificationsQueue")] // the tests that read the notifications queue (QueueName) take turns
    public class QueueMessageTests
    {
        public class RecordingHandler : NotificationMessageHandler
        {
            /// <summary>
            /// Static and shared across tests, so a test that checks it clears it first.
            /// </summary>
            public static readonly List<string> Executed = new List<string>();

            public override Task ExecuteAsync(Dictionary<string, object> data)
            {
                // Records the type and the data's Id, e.g. "DeleteMetadata:1" for the first
                // message of the sequence test.
                Executed.Add(Type + ":" + data["Id"]);
                return Task.CompletedTask;
            }
        }

        private static NotificationsQueueMessage Message(ActionType type, int id) =>
            new NotificationsQueueMessage { MessageHandler = new RecordingHandler { Type = type }, MessageData = { ["Id"] = id } };

        // Takes the next message as the programs' starts do and reads it as 003's and 008's Functions do.
        private static QueueMessage ReceiveAsReceiversDo(MsmqQueueManager manager)
        {
            // Waits up to ten seconds, and null means nothing arrived.
            var item = manager.Receive(TimeSpan.FromSeconds(10));
            Assert.NotNull(item);
            // TypeNameHandling.All restores the concrete message and handler types from the names
            // in the body; without it the handler would not come back as a RecordingHandler.
            return JsonConvert.DeserializeObject<QueueMessage>(item.Body, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All });
        }

        private static MsmqQueueManager EmptiedQueue(string name)
        {
            var manager = new MsmqQueueManager(name);
            // Reads with a short timeout until nothing comes, leaving the queue empty.
            while (manager.Receive(TimeSpan.FromMilliseconds(300)) != null) { }
            return manager;
        }

        [Fact]
        public void SentMessageIsReceivedWithItsHandlerAndData()
        {
            var manager = EmptiedQueue(ConfigurationManager.AppSettings["QueueName"]);
            var sent = Message(ActionType.InitAggregation, 7);
            sent.ErrorsCount = 2;

            new QueueMessageSender().AddToQueue(sent);
            var received = ReceiveAsReceiversDo(manager);

            // The message and its handler keep their concrete types, and the message keeps its
            // error count and its data across the trip.
            Assert.IsType<NotificationsQueueMessage>(received);
            var handler = Assert.IsType<RecordingHandler>(received.MessageHandler);
            Assert.Equal(ActionType.InitAggregation, handler.Type);
            Assert.Equal(2, received.ErrorsCount);
            // The Id is compared as text, since the JSON round trip need not give back an int.
            Assert.Equal("7", received.MessageData["Id"].ToString());
            // The queue is empty afterwards, so the send put exactly one message on it.
            Assert.Null(new MsmqQueueManager(ConfigurationManager.AppSettings["QueueName"]).Receive(TimeSpan.FromMilliseconds(300)));
        }

        [Fact]
        public async Task SequentialMessageRunsItsMessagesInOrderAfterTheTrip()
        {
            // A plain name, as 003 passes "priority", is a private queue of this machine.
            var manager = EmptiedQueue(@".\private$\zenririx.tests.sequence");
            var sequence = new SequentialQueueMessage();
            sequence.Messages.Add(Message(ActionType.DeleteMetadata, 1));
            sequence.Messages.Add(Message(ActionType.InitMetadata, 2));
            RecordingHandler.Executed.Clear();

            new QueueMessageSender("zenririx.tests.sequence").AddToQueue(sequence);
            var received = ReceiveAsReceiversDo(manager);
            // Executing the received sequence runs each inner message's handler in list order.
            await received.MessageHandler.ExecuteAsync(received.MessageData);

            Assert.Equal(new[] { ActionType.DeleteMetadata + ":1", ActionType.InitMetadata + ":2" }, RecordingHandler.Executed);
        }
    }
}
