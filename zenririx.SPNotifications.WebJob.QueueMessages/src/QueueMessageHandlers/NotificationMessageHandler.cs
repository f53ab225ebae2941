/*
 * Base for notification handlers. It holds the ActionType that subclasses pass to the actions they
 * add, and a handler name that defaults to the runtime class name.
 */
using System;
using zenririx.Common.Queue.QueueMessage.Handlers;
using zenririx.SPNotifications.DataAccess.Entities;

// ReSharper disable CheckNamespace

namespace zenririx.SPNotifications.WebJob.QueueMessages.QueueMessageHandlers
{
    public abstract class NotificationMessageHandler : BaseMessageHandler
    {
        public ActionType Type { get; set; }

        public virtual string GetHandlerName()
        {
            return GetType().Name;
        }
    }
}
