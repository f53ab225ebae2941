/*
 * Receives string messages pushed from a SignalR hub and passes them to the OnMessageRecieved
 * callback. Connect registers a handler for the lowercased receive method name before it starts
 * the connection. GetClientIdentifier connects and asks the hub for this client's channel
 * identifier. Disconnect clears the callback and the subscription before it closes the connection.
 */
using System;
using Microsoft.AspNet.SignalR.Client;
using System.Threading.Tasks;

namespace zenririx.Common.ServerData.HubMessages.HubClient
{
    public class HubMessageReciever : BaseHubClient, IMessageReciever
    {
        public Action<object, string> OnMessageRecieved;

        private readonly string _methodName;
        private IDisposable _subscription;

        public HubMessageReciever(string enpoint, string hubName)
            : base(enpoint, hubName) { _methodName = HubMessageMethodNames.RecieveMessageResolve.ToLower(); }

        protected override void Connect()
        {
            if (IsConnected())
                return;

            // Disposing the earlier subscription before registering again means a reconnect never
            // leaves two handlers, each of which would deliver every message.
            _subscription?.Dispose();
            _subscription = Hub.On(_methodName, (Action<string>)Recieve);

            base.Connect();
        }

        public string GetClientIdentifier()
        {
            Connect();
            Task<string> identifierTask = Hub.Invoke<string>(HubMessageMethodNames.RequestMessageChannelIdentifier);
            identifierTask.Wait();
            return identifierTask.Result;
        }

        protected override void Disconnect()
        {
            // The callback is cleared first, so a message that arrives during shutdown reaches no
            // subscriber.
            OnMessageRecieved = null;

            _subscription?.Dispose();

            base.Disconnect();
        }

        public void Recieve(string message)
        {
            OnMessageRecieved?.Invoke(this, message);
        }
    }
}
