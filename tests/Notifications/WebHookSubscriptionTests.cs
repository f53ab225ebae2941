using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.StandIn;
using Xunit;
using zenririx.SPNotifications.Common.Managers;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.Common.Subscriptions;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;
using System.Web;
using zenririx.Tests.Common;
using zenririx.Tests.CSOM;

namespace zenririx.Tests.Notifications
{
    /// <summary>
    /// The SharePoint stand-in's HTTP server on 127.0.0.1:8089 over the tests' store (started when
    /// nothing listens there yet), and the notifications handler on 127.0.0.1:8391/hook/ (the
    /// NotificationWebHookHandlerUrl of tests/App.config), which echoes SharePoint's validation token.
    /// </summary>
    public sealed class WebHookServers : IDisposable
    {
        private readonly Process server;
        private readonly TcpListener handler = new TcpListener(IPAddress.Loopback, 8391);
        private readonly Thread serving;
        public readonly ConcurrentQueue<string> ValidationTokens = new ConcurrentQueue<string>();

        public WebHookServers()
        {
            if (!Listening(8089))
            {
                var exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/SharePoint/Server/bin/Debug/net48/SharePointServer.exe"));
                server = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" --port 8089 --store \"{SiteStore.Folder}\"") { UseShellExecute = false });
                for (int i = 0; i < 100 && !Listening(8089); i++) Thread.Sleep(100);
            }
            handler.Start();
            serving = new Thread(Serve) { IsBackground = true };
            serving.Start();
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try { client = handler.AcceptTcpClient(); }
                catch (Exception) { return; } // stopped
                using (client)
                {
                    try
                    {
                        var target = RawHttp.ReadRequest(client.GetStream(), out _);
                        int query = target.IndexOf('?');
                        var token = query < 0 ? null : HttpUtility.ParseQueryString(target.Substring(query))["validationtoken"];
                        if (!string.IsNullOrEmpty(token)) ValidationTokens.Enqueue(token);
                        RawHttp.WriteResponse(client.GetStream(), 200, "text/plain", token ?? string.Empty);
                    }
                    catch (IOException) { }
                }
            }
        }

        private static bool Listening(int port)
        {
            try { using (var c = new TcpClient()) { c.Connect("127.0.0.1", port); return true; } }
            catch (SocketException) { return false; }
        }

        public void Dispose()
        {
            handler.Stop();
            serving.Join();
            // waited for, so the next fixture finds the port free and starts its own server
            if (server != null && !server.HasExited) { server.Kill(); server.WaitForExit(); }
        }
    }

    /// <summary>
    /// 007's WebHooksSubscriber, as the jobs subscribe a configuration's list: the first run creates
    /// a list webhook (SharePoint validates the handler first) and records its id in the change log;
    /// a later run renews that same subscription instead of adding another.
    /// </summary>
    [Collection("WebHookServers")] // one WebHookServers at a time: they listen on fixed ports
    public class WebHookSubscriptionTests : IClassFixture<WebHookServers>
    {
        private readonly WebHookServers servers;

        public WebHookSubscriptionTests(WebHookServers servers) { this.servers = servers; }

        [Fact]
        public void FirstRunCreatesAValidatedWebhookAndTheNextRunRenewsIt()
        {
            var url = TestSite.Create(TestSite.Tasks);
            using (var ctx = new ClientContext(url))
            {
                var list = ctx.Web.Lists.GetByTitle("Tasks");
                ctx.Load(list, l => l.Id);
                ctx.ExecuteQuery();
                var config = new TriggeredAction { WebUrl = url, TenantId = Guid.NewGuid() };
                var changeLog = new ChangeLog();

                Assert.True(new WebHooksSubscriber(config, list.Id).Subscribe(changeLog, "state-1"));
                Assert.False(string.IsNullOrEmpty(changeLog.WebHookId));
                Assert.NotEmpty(servers.ValidationTokens);
                var first = new WebHookManager(ctx).GetListWebHooksAsync(list.Id.ToString()).Result.Value.Single();
                Assert.Equal(new[] { changeLog.WebHookId, "http://127.0.0.1:8391/hook/", "state-1" }, new[] { first.Id, first.NotificationUrl, first.ClientState });

                var firstId = changeLog.WebHookId;
                Assert.True(new WebHooksSubscriber(config, list.Id).Subscribe(changeLog, "state-2"));
                var renewed = new WebHookManager(ctx).GetListWebHooksAsync(list.Id.ToString()).Result.Value.Single();
                Assert.Equal(new[] { firstId, firstId, "state-2" }, new[] { changeLog.WebHookId, renewed.Id, renewed.ClientState });
                Assert.True(renewed.ExpirationDateTime > DateTime.UtcNow.AddMonths(2));
            }
        }

        /// <summary>
        /// 007's EventReceiversManager over CSOM (no app token configured): DeleteReceivers removes the list's
        /// receivers of that client state, named as GetReceiverClientState reads them, and leaves another state's.
        /// </summary>
        [Fact]
        public void DeleteReceiversRemovesOnlyThatClientStatesReceivers()
        {
            var listId = Guid.NewGuid();
            var url = TestSite.Create(@"{ 'Webs': [ { 'Title': 'Shop', 'Lists': [ { 'Title': 'Orders', 'Id': '" + listId + @"', 'EventReceivers': [
                { 'ReceiverName': 'SPBots#orders-state', 'EventType': 10001 }, { 'ReceiverName': 'SPBots#other-state', 'EventType': 10001 } ] } ] } ] }");
            using (var ctx = new ClientContext(url))
            {
                new EventReceiversManager(ctx).DeleteReceivers(listId, "orders-state");
                Assert.Equal("other-state", new EventReceiversManager(ctx).GetReceiverClientState(listId));
            }
        }

        /// <summary>
        /// 007's EventReceiversManager over CSOM (no app token configured): AddReceivers registers one receiver
        /// per event type, named for the client state, in place of that state's earlier ones.
        /// </summary>
        [Fact]
        public void AddReceiversRegistersOneReceiverPerTypeOverCsom()
        {
            var listId = Guid.NewGuid();
            var url = TestSite.Create(@"{ 'Webs': [ { 'Title': 'Shop', 'Lists': [ { 'Title': 'Orders', 'Id': '" + listId + @"', 'EventReceivers': [
                { 'ReceiverName': 'SPBots#orders-state', 'EventType': 10001 } ] } ] } ] }");
            using (var ctx = new ClientContext(url))
            {
                new EventReceiversManager(ctx).AddReceivers(listId, "http://127.0.0.1:8391/events", "orders-state",
                    new[] { EventReceiverType.ItemAdded, EventReceiverType.ItemUpdated });
            }
            using (var ctx = new ClientContext(url))
            {
                var receivers = ctx.Web.Lists.GetById(listId).EventReceivers;
                ctx.Load(receivers);
                ctx.ExecuteQuery();
                Assert.Equal(new[] { "SPBots#orders-state", "SPBots#orders-state" }, receivers.Select(r => r.ReceiverName));
            }
        }

        /// <summary>
        /// 007's ClientContextProvider, as the jobs open a configuration's site: with SP.UseDefaultCredentials
        /// true (tests/App.config) the context signs in with the process's network credentials.
        /// </summary>
        [Fact]
        public void ContextSignsInAsTheProcessWhenDefaultCredentialsAreAsked()
        {
            var config = new TriggeredAction { WebUrl = "http://127.0.0.1:8089/sites/any", TenantId = Guid.NewGuid() };
            using (var ctx = new ClientContextProvider(config, false).GetContext())
            {
                Assert.Same(CredentialCache.DefaultNetworkCredentials, ctx.Credentials);
            }
        }
    }
}
