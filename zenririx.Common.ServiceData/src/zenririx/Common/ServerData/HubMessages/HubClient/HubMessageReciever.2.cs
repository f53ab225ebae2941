/*
 * Receives messages pushed by a SignalR hub and hands each one to the OnMessageRecieved callback,
 * passing itself as sender. Connect registers the handler before the connection starts, and
 * GetClientIdentifier asks the hub for this client's id.
 */
namespace zenririx.Common.ServerData.HubMessages.HubClient
{
    using System;

    using Microsoft.AspNet.SignalR.Client;

    public class HubMessageReciever : BaseHubClient, IMessageReciever
    {
        public Action<object, string> OnMessageRecieved;

        private readonly string receiveHubName;

        private IDisposable subscription;

        public HubMessageReciever(string enpoint, string hubName)
            : base(enpoint, hubName)
        {
            // The lower-cased name "recieve" is the client method name the hub's pushes must use
            // to reach Recieve.
            this.receiveHubName = "Recieve".ToLower();
        }

        protected override void Connect()
        {
            if (this.IsConnected())
            {
                return;
            }

            // Drops any earlier registration so a second connect does not call Recieve twice per
            // message.
            this.subscription?.Dispose();
            this.subscription = this.Hub.On<string>(this.receiveHubName, this.Recieve);

            base.Connect();
        }

        public string GetClientIdentifier()
        {
            this.Connect();
            // Connects first, then blocks until the hub returns the identifier.
            var task = this.Hub.Invoke<string>("GetClientIdentifier", Array.Empty<object>());
            task.Wait();
            return task.Result;
        }

        protected override void Disconnect()
        {
            // The callback is cleared before teardown so no message reaches it while the
            // connection closes.
            this.OnMessageRecieved = null;
            this.subscription?.Dispose();
            base.Disconnect();
        }

        public void Recieve(string message)
        {
            this.OnMessageRecieved?.Invoke(this, message);
        }
    }
}
