/*
 * Sends messages to a hub client by identifier, serializing non-string messages to JSON first; a
 * null or empty identifier makes Send return without connecting.
 */
namespace zenririx.Common.ServerData.HubMessages.HubClient
{
    using Newtonsoft.Json;

    public class HubMessageSender : BaseHubClient, IMessageSender
    {
        public HubMessageSender(string enpoint, string hubName)
            : base(enpoint, hubName)
        {
        }

        public void Send(string message, string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return;
            }

            this.Connect();
            this.Hub.Invoke("Send", message, identifier).Wait();
        }

        public void Send(object message, string identifier)
        {
            // A string passed as object lands here too, so it is sent as a quoted JSON string
            // literal.
            var serializedMessage = JsonConvert.SerializeObject(message);
            this.Send(serializedMessage, identifier);

        }
    }
}
