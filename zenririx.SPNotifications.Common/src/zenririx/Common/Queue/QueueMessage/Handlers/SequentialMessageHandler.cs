using System.Collections.Generic;
using System.Threading.Tasks;

namespace zenririx.Common.Queue.QueueMessage.Handlers
{
    /// <summary>
    /// Handler of a SequentialQueueMessage: executes the inner messages one after another, each
    /// with its own handler and data. A failure stops the sequence and is raised to the receiver,
    /// which queues the whole sequence again.
    /// </summary>
    public class SequentialMessageHandler : BaseMessageHandler
    {
        public SequentialMessageHandler()
        {
            Messages = new List<QueueMessage>();
        }

        /// <summary>The messages in execution order</summary>
        public List<QueueMessage> Messages { get; set; }

        public override async Task ExecuteAsync(Dictionary<string, object> data)
        {
            foreach (var message in Messages)
            {
                await message.MessageHandler.ExecuteAsync(message.MessageData);
            }
        }
    }
}
