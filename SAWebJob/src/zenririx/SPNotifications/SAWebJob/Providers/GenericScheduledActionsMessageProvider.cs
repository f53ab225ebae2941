/*
 * Builds scheduled-action queue messages from a triggering-action configuration. Subclasses supply
 * the handler, the payload dictionary and the mapping to action types, and the base assembles
 * them. GetAddMessage and GetDeleteMessage each build a fresh message through GetMessage and then
 * stamp the handler's ActionType.
 */
using System.Collections.Generic;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions;
using zenririx.SPNotifications.SAWebJob.QueueMessages;
using zenririx.SPNotifications.SAWebJob.QueueMessages.QueueMessageHandlers;

namespace zenririx.SPNotifications.SAWebJob.Providers
{
    public abstract class GenericScheduledActionsMessageProvider<TEntity, TQueueMessage>
        where TEntity : TriggeringActionBase
        where TQueueMessage : ScheduledActionsQueueMessage, new()
    {
        /// <summary>
        /// Kept only for subclasses to read when they build the handler and the data; it is not
        /// checked for null.
        /// </summary>
        private readonly TEntity _configuration;

        protected GenericScheduledActionsMessageProvider(TEntity configuration)
        {
            _configuration = configuration;
        }

        protected TEntity Configuration
        {
            get { return _configuration; }
        }

        public TQueueMessage GetAddMessage()
        {
            var message = GetMessage();
            // Setting ActionType after GetMessage overwrites any type the handler from GetHandler
            // already had.
            message.MessageHandler.ActionType = GetAddType();
            return message;
        }

        public TQueueMessage GetDeleteMessage(Common.DeleteMethodType deleteMethod)
        {
            var message = GetMessage();
            // Subclasses decide which ScheduledActionsActionType each DeleteMethodType maps to.
            message.MessageHandler.ActionType = GetDeleteType(deleteMethod);
            return message;
        }

        protected virtual TQueueMessage GetMessage()
        {
            // The initializer runs after the parameterless constructor, so the handler from
            // GetHandler replaces any handler the constructor made. GetHandler must return
            // non-null, or the ActionType assignments in the public methods throw.
            var message = new TQueueMessage { MessageHandler = GetHandler(), MessageData = GetData() };
            return message;
        }

        protected abstract ScheduledActionMessageHandler GetHandler();
        protected abstract Dictionary<string, object> GetData();
        protected abstract ScheduledActionsActionType GetAddType();
        protected abstract ScheduledActionsActionType GetDeleteType(Common.DeleteMethodType deleteMethod);
    }
}
