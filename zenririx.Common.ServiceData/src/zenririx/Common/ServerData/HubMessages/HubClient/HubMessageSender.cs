/*
 * Sends messages to a hub channel named by an identifier and connects on first use.
 */
using Newtonsoft.Json;

namespace zenririx.Common.ServerData.HubMessages.HubClient
{
    public class HubMessageSender : BaseHubClient, IMessageSender
    {
        public HubMessageSender(string enpoint, string hubName)
            : base(enpoint, hubName)
        {
        }

        public void Send(string message, string identifier)
        {
            // With a null or empty identifier, Send does nothing and never connects.
            if (string.IsNullOrEmpty(identifier))
                return;

            Connect();

            Hub.Invoke(HubMessageMethodNames.SendMessage, message, identifier).Wait();
        }

        public void Send(object message, string identifier)
        {
            // Objects are serialized to JSON with Newtonsoft defaults, then sent through the
            // string overload.
            string serializedMessage = JsonConvert.SerializeObject(message);
            Send(serializedMessage, identifier);
        }
    }
}
