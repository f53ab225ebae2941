using System.Collections.Generic;
using System.Threading.Tasks;

namespace zenririx.Common.Queue.QueueMessage.Handlers
{
    /// <summary>
    /// Does the work of a queue message. Handlers travel inside the message, so the members they
    /// declare are serialized with it.
    /// </summary>
    public abstract class BaseMessageHandler
    {
        /// <summary>
        /// Executes the message
        /// </summary>
        /// <param name="data">The message data</param>
        public abstract Task ExecuteAsync(Dictionary<string, object> data);
    }
}
