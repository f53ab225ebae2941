using zenririx.SPNotifications.Common;

namespace zenririx.SPNotifications.WebJob.QueueMessages.Providers
{
    /// <summary>
    /// This interface represents a generic methods to provides messages to the Queue
    /// </summary>
    public interface IMessageProvider
    {
        /// <summary>
        /// Provides a message of Init configuration
        /// </summary>
        NotificationsQueueMessage GetInitMessage();

        /// <summary>
        /// Provides a message of Delete configuration
        /// </summary>
        NotificationsQueueMessage GetDeleteMessage(DeleteMethodType deleteMethod);
    }
}
