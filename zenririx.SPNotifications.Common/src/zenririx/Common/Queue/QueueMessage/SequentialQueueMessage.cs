using System.Collections.Generic;
using Newtonsoft.Json;
using zenririx.Common.Queue.QueueMessage.Handlers;

namespace zenririx.Common.Queue.QueueMessage
{
    /// <summary>
    /// One queue message carrying several messages that are executed in the order they were added,
    /// e.g. the removal of an old configuration ahead of the setup of the new one.
    /// </summary>
    public class SequentialQueueMessage : QueueMessage<SequentialMessageHandler>
    {
        public SequentialQueueMessage()
        {
            MessageHandler = new SequentialMessageHandler();
        }

        /// <summary>The messages in execution order (held and serialized by the handler)</summary>
        [JsonIgnore]
        public List<QueueMessage> Messages
        {
            get { return MessageHandler.Messages; }
        }
    }
}
