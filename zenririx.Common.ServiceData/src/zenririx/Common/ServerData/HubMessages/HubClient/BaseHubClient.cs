/*
 * Wraps a SignalR client connection to one hub endpoint so that subclasses can use it. The
 * constructor builds the connection and a proxy for the named hub but doesn't start it. Subclasses
 * call Connect before invoking hub methods, and Dispose closes the connection through the
 * overridable Disconnect.
 */
using Microsoft.AspNet.SignalR.Client;
using System;
using zenririx.SPApps.Common.ServerUtilities.Extensions;

namespace zenririx.Common.ServerData.HubMessages.HubClient
{
    public class BaseHubClient : IDisposable
    {
        private readonly string _enpoint;
        private readonly HubConnection _hubConnection;
        private readonly IHubProxy _hubProxy;

        public BaseHubClient(string enpoint, string hubName)
        {
            // The endpoint must be non-null before the HubConnection is built from it.
            enpoint.ArgumentNotNull(nameof(enpoint));
            _enpoint = enpoint;
            _hubConnection = new HubConnection(Enpoint);
            _hubProxy = Connection.CreateHubProxy(hubName);
        }

        public string Enpoint => _enpoint;

        protected HubConnection Connection => _hubConnection;

        protected IHubProxy Hub => _hubProxy;

        protected virtual void Connect()
        {
            if (!IsConnected())
            {
                // Blocking on Start means Connect returns only once the connection is up. A failed
                // start is raised from Wait as an AggregateException.
                Connection.Start().Wait();
            }
        }

        protected virtual bool IsConnected()
        {
            return Connection.State == ConnectionState.Connected;
        }

        protected virtual void Disconnect()
        {
            Connection.Dispose();
        }

        public void Dispose()
        {
            Disconnect();
        }
    }
}
