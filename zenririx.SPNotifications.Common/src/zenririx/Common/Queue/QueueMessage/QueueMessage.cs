using System.Collections.Generic;
using zenririx.Common.Queue.QueueMessage.Handlers;

namespace zenririx.Common.Queue.QueueMessage
{
    /// <summary>
    /// A unit of work put on a queue: the handler that does the work, the data it works on and the
    /// number of failed attempts. It travels as JSON with type names, so a receiver gets back the
    /// concrete message and handler types.
    /// </summary>
    public class QueueMessage
    {
        public QueueMessage()
        {
            // Filled by callers with collection initializers, so it is never null.
            MessageData = new Dictionary<string, object>();
        }

        /// <summary>Handler that executes the message</summary>
        public BaseMessageHandler MessageHandler { get; set; }

        /// <summary>Data passed to the handler</summary>
        public Dictionary<string, object> MessageData { get; set; }

        /// <summary>How many times processing failed; a receiver increments it and queues the message again</summary>
        public int ErrorsCount { get; set; }
    }

    /// <summary>
    /// Queue message whose handler is of a known type, so senders can set the handler's own members.
    /// </summary>
    /// <typeparam name="THandler">Handler type</typeparam>
    public class QueueMessage<THandler> : QueueMessage where THandler : BaseMessageHandler
    {
        /// <summary>Handler that executes the message (the same handler as the base one)</summary>
        public new THandler MessageHandler
        {
            get { return (THandler)base.MessageHandler; }
            set { base.MessageHandler = value; }
        }
    }
}
