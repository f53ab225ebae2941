/*
 * Binds the generic QueueMessage base to NotificationMessageHandler as this message type's handler
 * parameter.
 */
using zenririx.Common.Queue.QueueMessage;
using zenririx.SPNotifications.WebJob.QueueMessages.QueueMessageHandlers;
// ReSharper disable CheckNamespace

namespace zenririx.SPNotifications.WebJob.QueueMessages
{
    public class NotificationsQueueMessage : QueueMessage<NotificationMessageHandler>
    {
    }
}
