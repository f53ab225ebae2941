/*
 * Wraps a SignalR client connection and one hub proxy for subclasses that send or receive
 * messages. The constructor only builds the connection and proxy; Connect starts the connection on
 * demand and blocks until the start finishes, and Dispose tears it down through Disconnect.
 * Subclasses override Connect and Disconnect to add their own setup and cleanup around these
 * steps.
 */
namespace zenririx.Common.ServerData.HubMessages.HubClient
{
    using System;

    using Microsoft.AspNet.SignalR.Client;

    using zenririx.SPApps.Common.ServerUtilities.Extensions;

    public class BaseHubClient : IDisposable
    {
        private readonly string enpoint;
        private readonly HubConnection connection;
        private readonly IHubProxy hub;

        public BaseHubClient(string enpoint, string hubName)
        {
            // The endpoint is checked before HubConnection is built from it; hubName is passed on
            // without a check.
            enpoint.ArgumentNotNull(nameof(enpoint));
            this.enpoint = enpoint;
            this.connection = new HubConnection(this.Enpoint);
            // The SignalR client needs hub proxies created before the connection starts, which is
            // why this happens here and not in Connect.
            this.hub = this.Connection.CreateHubProxy(hubName);
        }

        public string Enpoint
        {
            get
            {
                return this.enpoint;
            }
        }

        protected HubConnection Connection
        {
            get
            {
                return this.connection;
            }
        }

        protected IHubProxy Hub
        {
            get
            {
                return this.hub;
            }
        }

        protected virtual void Connect()
        {
            if (!this.IsConnected())
            {
                // Wait blocks the calling thread until the start finishes, and a failed start
                // surfaces as an AggregateException.
                this.Connection.Start().Wait();
            }
        }

        protected virtual bool IsConnected()
        {
            return this.Connection.State == ConnectionState.Connected;
        }

        protected virtual void Disconnect()
        {
            // Disposing the connection also stops it.
            this.Connection.Dispose();
        }

        public void Dispose()
        {
            this.Disconnect();
        }
    }
}
