/*
 * Queue message typed to ScheduledActionMessageHandler. The constructor creates a handler, so a
 * new message always has one to configure.
 */
using zenririx.Common.Queue.QueueMessage;
using zenririx.SPNotifications.SAWebJob.QueueMessages.QueueMessageHandlers;

namespace zenririx.SPNotifications.SAWebJob.QueueMessages
{
    public class ScheduledActionsQueueMessage : QueueMessage<ScheduledActionMessageHandler>
    {
        public ScheduledActionsQueueMessage()
        {
            MessageHandler = new ScheduledActionMessageHandler();
        }
    }
}
