using System;
using System.Messaging;
using Newtonsoft.Json;
using zenririx.Common.Queue.Factories;
using zenririx.Common.Queue.Models;

namespace zenririx.Common.Queue.Managers.MSMQ
{
    /// <summary>
    /// Sends queue messages to, and receives them from, a private MSMQ queue of this machine. The
    /// body of an MSMQ message is the queue message as JSON with type names.
    /// </summary>
    public class MsmqQueueManager : IQueueManager
    {
        private const string PrivateQueuePrefix = @".\private$\";

        private readonly string _queuePath;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="queueName">A queue name (e.g. "priority"), taken as a private queue of this
        /// machine, or a full queue path (e.g. ".\private$\priority")</param>
        public MsmqQueueManager(string queueName)
        {
            if (string.IsNullOrEmpty(queueName))
            {
                throw new ArgumentNullException(nameof(queueName), "The queue name is not set.");
            }

            _queuePath = queueName.Contains(@"\") ? queueName : PrivateQueuePrefix + queueName;
        }

        /// <summary>
        /// Add item to queue
        /// </summary>
        /// <param name="message">The message to send</param>
        public void AddToQueue(QueueMessage.QueueMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            var body = JsonConvert.SerializeObject(message, QueueSerializerSettingsFactory.Create());
            using (var queue = OpenQueue())
            {
                queue.Send(new Message(body, queue.Formatter) { Label = message.GetType().Name });
            }
        }

        /// <summary>
        /// Takes the next message from the queue, waiting for one up to the timeout.
        /// </summary>
        /// <param name="timeout">How long to wait for a message</param>
        /// <returns>The message, or null when none came within the timeout</returns>
        public ReceivedQueueItem Receive(TimeSpan timeout)
        {
            using (var queue = OpenQueue())
            {
                Message message;
                try
                {
                    message = queue.Receive(timeout);
                }
                catch (MessageQueueException exception) when (IsTimeout(exception))
                {
                    return null;
                }

                return new ReceivedQueueItem { Id = message.Id, Body = (string)message.Body };
            }
        }

        /// <summary>
        /// Opens the queue, creating it first when this machine does not have it.
        /// </summary>
        private MessageQueue OpenQueue()
        {
            var queue = MessageQueue.Exists(_queuePath) ? new MessageQueue(_queuePath) : MessageQueue.Create(_queuePath);
            queue.Formatter = new XmlMessageFormatter(new[] { typeof(string) });
            return queue;
        }

        /// <summary>
        /// MSMQ reports a receive timeout as IOTimeout; Mono's System.Messaging (over RabbitMQ)
        /// reports it as Generic ("No Message Available") and an unreachable broker otherwise.
        /// </summary>
        private static bool IsTimeout(MessageQueueException exception)
        {
            return exception.MessageQueueErrorCode == MessageQueueErrorCode.IOTimeout
                || (IsMono && exception.MessageQueueErrorCode == MessageQueueErrorCode.Generic);
        }

        private static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;
    }
}
