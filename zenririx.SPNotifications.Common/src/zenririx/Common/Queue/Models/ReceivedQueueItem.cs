namespace zenririx.Common.Queue.Models
{
    /// <summary>
    /// A message taken from a queue: its queue id and its body, the serialized queue message that
    /// a program passes to its Functions.ProcessQueueMessage.
    /// </summary>
    public class ReceivedQueueItem
    {
        public string Id { get; set; }

        public string Body { get; set; }
    }
}
