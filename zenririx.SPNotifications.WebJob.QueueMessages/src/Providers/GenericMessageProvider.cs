using System.Collections.Generic;
using zenririx.Common.Queue.QueueMessage;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.WebJob.QueueMessages.QueueMessageHandlers;

namespace zenririx.SPNotifications.WebJob.QueueMessages.Providers
{
    /// <summary>
    /// Abstract Message provider class. 
    /// this class knows how to init or delete Queue message type.
    /// </summary>
    /// <typeparam name="T">IRetrievableConfiguration definition (i.e.: Trigger/File/CalculatedExpression/MetadataInheritance ...)</typeparam>
    public abstract class GenericMessageProvider<T> : IMessageProvider where T : IRetrievableConfiguration
    {
        /// <summary>Concrete implementation should return a message handler type</summary>
        /// <returns>MessageHandler that can handle the message</returns>
        protected abstract NotificationMessageHandler GetHandler();

        /// <summary>
        /// Concrete implementation should return the message data object.
        /// </summary>
        /// <returns>Message data dictionary</returns>
        protected abstract Dictionary<string, object> GetData();

        /// <summary>
        /// Gets the type of the init action to be handled by the message handler
        /// </summary>
        /// <returns>ActionType</returns>
        protected abstract ActionType GetInitType();

        /// <summary>
        /// Gets the type of the deletion action to be handled by the message handler
        /// </summary>
        /// <returns>ActionType</returns>
        protected abstract ActionType GetDeleteType(DeleteMethodType deleteMethod);

        /// <summary>Base configuration element</summary>
        protected T Configuration { get; }

        /// <summary>
        /// Configuration is set once here and read by GetData in derived classes; those overrides
        /// run after construction, so the value is already present.
        /// </summary>
        protected GenericMessageProvider(T configuration)
        {
            Configuration = configuration;
        }

        /// <summary>
        /// Gets the command action for installing this element
        /// </summary>
        public NotificationsQueueMessage GetInitMessage()
        {
            // GetMessage leaves the handler type unset; it is filled in here, after the handler
            // exists, and a message returned before this step has no action type.
            var result = GetMessage();
            result.MessageHandler.Type = GetInitType();
            return result;
        }

        /// <summary>
        /// Gets the command action for Deleting this element
        /// </summary>
        /// <param name="deleteMethod">The delete method</param>
        public NotificationsQueueMessage GetDeleteMessage(DeleteMethodType deleteMethod)
        {
            // Same order as the init message: build first, then stamp the delete action type on
            // the handler just created. An unsupported deleteMethod throws here, so no message is
            // returned.
            var result = GetMessage();
            result.MessageHandler.Type = GetDeleteType(deleteMethod);
            return result;
        }

        /// <summary>
        /// Get message instance with the right type definition.
        /// </summary>
        /// <returns>Message that include a handler and set for the right configuration type</returns>
        protected virtual NotificationsQueueMessage GetMessage()
        {
            // Each call builds a new message with a new handler and data dictionary, so init and
            // delete messages never share state.
            NotificationsQueueMessage result = new NotificationsQueueMessage() { MessageHandler = GetHandler() };
            result.MessageData = GetData();
            return result;
        }
    }
}
