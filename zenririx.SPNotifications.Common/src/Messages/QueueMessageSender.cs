using System.Configuration;
using zenririx.Common.Queue.Managers;
using zenririx.Common.Queue.Models;
using zenririx.Common.Queue.Managers.MSMQ;
using zenririx.Common.Queue.QueueMessage;

namespace zenririx.SPNotifications.Common.Messages
{
    /// <summary>
    /// it sends messages to a microsoft message queue server
    /// </summary>
    public class QueueMessageSender
    {
        /// <summary>
        /// Uses the queue name from the QueueName app setting
        /// </summary>
        public QueueMessageSender() : this("%QueueName%") { }


        private string _queueName = string.Empty;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="queueName"></param>
        public QueueMessageSender(string queueName)
        {            
            // A name wrapped in percent signs is read from appSettings, e.g. "%QueueName%" reads
            // the setting "QueueName". A missing setting leaves the name null, and a null argument
            // throws here.
            _queueName = (queueName.StartsWith(@"%") ? ConfigurationManager.AppSettings[queueName.Trim(new[] { '%' })] : queueName );
        }

        /// <summary>
        /// Add item to queue
        /// </summary>
        /// <param name="message"></param>
        public void AddToQueue(QueueMessage message)
        {            
            // A new queue manager is created for every message.
            GetQueueManager(_queueName).AddToQueue(message);            
        }


        /// <summary>
        /// Get queue manager instance of the message queue manager
        /// </summary>
        /// <returns></returns>
        private IQueueManager GetQueueManager(string s)
        {
            return new MsmqQueueManager(_queueName);
        }

    }
}
