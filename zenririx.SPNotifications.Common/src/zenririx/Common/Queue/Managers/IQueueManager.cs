namespace zenririx.Common.Queue.Managers
{
    /// <summary>
    /// Puts queue messages on a queue
    /// </summary>
    public interface IQueueManager
    {
        /// <summary>
        /// Add item to queue
        /// </summary>
        /// <param name="message">The message to send</param>
        void AddToQueue(QueueMessage.QueueMessage message);
    }
}
