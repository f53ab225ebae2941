/*
 * Checks the triggered-action, maintenance, transfer, error and webhook routes of the in-process
 * API, together with the messages they leave on the notifications queue. Request bodies come from
 * TriggeredAction, each with a web URL unique to its solution id, and answers are read as JSON
 * carrying Result or Error. Queue checks drain the queue first, then drain it again after the call
 * and keep the one message that names their row or client state, so each drain consumes everything
 * it saw. Some tests also seed or read the database directly through UnitOfWork or
 * NotificationsContext.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xunit;
using Microsoft.SharePoint.Client.EventReceivers;
using zenririx.SPNotifications.API.Services;
using zenririx.SPNotifications.Common.Messages;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.WebJob.QueueMessages;
using zenririx.SPNotifications.WebJob.QueueMessages.QueueMessageHandlers;
using zenririx.SPNotifications.WebJob.QueueMessages.QueueMessageHandlers.WebHooks;

namespace zenririx.Tests.API
{
    /// <summary>
    /// xUnit never runs tests of the same collection in parallel, so one test's drain cannot take
    /// another test's messages.
    /// </summary>
    [Collection("NotificationsQueue")]
    public class TriggeredActionApiTests
    {
        /// <summary>
        /// The queue the API writes to, named by the test configuration, the same one Drain reads.
        /// </summary>
        private static readonly string Queue = System.Configuration.ConfigurationManager.AppSettings["QueueName"];

        /// <summary>
        /// Body for the add route. The WebUrl embeds the solution id, so each test's rows sit on
        /// their own site; ActionsData is a JSON string holding one UPDATE_LIST_ITEM action.
        /// </summary>
        private static object TriggeredAction(Guid solutionId, string title) => new
        {
            Title = title, TargetListUrl = "Lists/Orders", TargetListId = Guid.NewGuid(), Trigger = 1, SolutionId = solutionId,
            TenantId = Guid.NewGuid(), WebUrl = "http://127.0.0.1:8089/sites/api-" + solutionId.ToString("N"),
            ActionsData = "[{\"ActionType\":\"UPDATE_LIST_ITEM\",\"type\":\"Action\",\"Title\":\"Set\",\"InternalName\":\"Set\",\"FieldsData\":{\"Amount\":\"1\"}}]"
        };

        [Fact]
        public async Task AddedTriggeredActionIsReadBackAndItsStartIsQueued()
        {
            var solutionId = Guid.NewGuid();
            // Declared dynamic so the test can read WebUrl back from the anonymous object.
            dynamic body = TriggeredAction(solutionId, "Order received");
            using (var api = new ApiServer())
            {
                // Empties the queue first, so the next drain holds only what the add call queued.
                ApiServer.Drain(Queue);
                var created = await api.PostAsync("api/triggered-action/add", body);
                // The id is assigned by the store and comes back in the response's Result.
                int id = (int)created["Result"]["Id"];

                // The site URL is escaped because it is passed in the query string.
                var read = await api.GetAsync($"api/triggered-action/get?solutionId={solutionId}&webUrl={Uri.EscapeDataString((string)body.WebUrl)}");
                var model = Assert.Single(read["Result"]);
                Assert.Equal(id, (int)model["Id"]);
                Assert.Equal("Order received", (string)model["Title"]);
                Assert.Contains("UPDATE_LIST_ITEM", (string)model["ActionsData"]);

                // Adding the row queues one start message whose data names this id.
                Assert.Equal(ActionType.StartRunTriggeredAction, QueuedFor(id).Type);

                // The user's delete marks the row and asks the jobs to delete it.
                var deleted = await api.PostAsync("api/triggered-action/delete", new { Id = id, SolutionId = solutionId });
                // The delete answers Result true and, instead of removing the row, queues a
                // rollback for it.
                Assert.True((bool)deleted["Result"]);
                Assert.Equal(ActionType.RollbackTriggeredAction, QueuedFor(id).Type);
                using (var unitOfWork = new UnitOfWork())
                {
                    // The row is still found by id, with NeedToDelete set.
                    Assert.True(unitOfWork.TriggeredActionsRepository.GetByID(id).NeedToDelete);
                }
            }
        }

        /// <summary>
        /// Drains the queue and requires exactly one notification message whose TriggeredActionId
        /// equals the id. Convert.ToInt32 is used because the value comes back from JSON as
        /// whatever numeric type the deserializer chose. The cast fails the test if the handler is
        /// of another type.
        /// </summary>
        private static NotificationMessageHandler QueuedFor(int triggeredActionId) =>
            (NotificationMessageHandler)ApiServer.Drain(Queue).OfType<NotificationsQueueMessage>()
                .Single(m => m.MessageData.TryGetValue("TriggeredActionId", out var value) && Convert.ToInt32(value) == triggeredActionId).MessageHandler;

        /// <summary>
        /// Each rule answers with an Error message in the response body rather than a failed
        /// status, so the body is parsed every time.
        /// </summary>
        [Fact]
        public async Task TriggeredActionRulesAnswerTheirErrors()
        {
            var solutionId = Guid.NewGuid();
            using (var api = new ApiServer())
            {
                // An empty title is refused before anything is stored.
                var untitled = await api.PostAsync("api/triggered-action/add", TriggeredAction(solutionId, ""));
                Assert.Equal("Title field is required.", (string)untitled["Error"]["ErrorMessage"]);

                var created = await api.PostAsync("api/triggered-action/add", TriggeredAction(solutionId, "Kept"));
                int id = (int)created["Result"]["Id"];
                // Deleting with a solution id other than the row's finds nothing.
                var otherSolution = await api.PostAsync("api/triggered-action/delete", new { Id = id, SolutionId = Guid.NewGuid() });
                Assert.Equal("Cannot find the triggered action.", (string)otherSolution["Error"]["ErrorMessage"]);
                // A save whose Id is the existing row but whose solution differs is refused the
                // same way; the JSON text goes through Json unchanged because it is a string.
                var foreign = Newtonsoft.Json.Linq.JObject.FromObject(TriggeredAction(Guid.NewGuid(), "Taken"));
                foreign["Id"] = id;
                var otherSave = await api.PostAsync("api/triggered-action/save", foreign.ToString());
                Assert.Equal("Cannot find the triggered action.", (string)otherSave["Error"]["ErrorMessage"]);
                // Removes the row the test made, using its own solution id.
                await api.PostAsync("api/triggered-action/delete", new { Id = id, SolutionId = solutionId });
            }
        }

        /// <summary>
        /// The maintenance check answers true only for a solution that has a triggered action
        /// stored on the given site.
        /// </summary>
        [Fact]
        public async Task HasConfigurationsIsTrueForTheSolutionOfATriggeredActionOnTheSite()
        {
            var solutionId = Guid.NewGuid();
            var site = "http://127.0.0.1:8089/sites/has-" + solutionId.ToString("N");
            var body = Newtonsoft.Json.Linq.JObject.FromObject(TriggeredAction(solutionId, "Configured"));
            body["WebUrl"] = site + "/sites/worklight"; // the solution's site, as SiteUrlNormalizer names it
            using (var api = new ApiServer())
            {
                await api.PostAsync("api/triggered-action/add", body.ToString());
                // The site URL, not the stored WebUrl, is what the check receives.
                Task<string> Has(Guid solution) => api.Client.GetStringAsync($"api/maintenance/hasconfigurations/{solution}?webUrl={Uri.EscapeDataString(site)}");

                Assert.Equal("true", await Has(solutionId));
                // A solution with nothing stored on the site answers false.
                Assert.Equal("false", await Has(Guid.NewGuid()));
            }
        }

        /// <summary>
        /// The transfer export of a site lists the solution's triggered action under Accelerators.
        /// </summary>
        [Fact]
        public async Task ExportOfASiteHasTheTriggeredActionOfItsSolution()
        {
            var solutionId = Guid.NewGuid();
            var site = "http://127.0.0.1:8089/sites/export-" + solutionId.ToString("N");
            var body = Newtonsoft.Json.Linq.JObject.FromObject(TriggeredAction(solutionId, "Exported"));
            body["WebUrl"] = site + "/sites/worklight"; // the solution's site, as SiteUrlNormalizer names it
            using (var api = new ApiServer())
            {
                await api.PostAsync("api/triggered-action/add", body.ToString());
                var export = await api.GetAsync($"api/transfer?solutionId={solutionId}&webUrl={Uri.EscapeDataString(site)}");

                // Exactly one accelerator is expected, since the solution id is new to this test.
                Assert.Equal("Exported", (string)Assert.Single(export["Accelerators"])["Title"]);
            }
        }

        /// <summary>
        /// Routes under the key filter refuse calls with no key or a wrong key; the webhook
        /// subscribe route takes calls without one.
        /// </summary>
        [Fact]
        public async Task RequestWithoutTheApiKeyIsRefusedAndWebHooksNeedNone()
        {
            using (var api = new ApiServer())
            {
                var refused = await api.Anonymous.PostAsync("api/triggered-action/add", ApiServer.Json(TriggeredAction(Guid.NewGuid(), "Refused")));
                // With no SB-ApiKey header the add route answers 401.
                Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
                var wrongKey = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, "api/triggered-action/get?solutionId=" + Guid.NewGuid() + "&webUrl=x");
                wrongKey.Headers.Add("SB-ApiKey", "wrong");
                // A wrong key is refused just like a missing one.
                Assert.Equal(HttpStatusCode.Unauthorized, (await api.Anonymous.SendAsync(wrongKey)).StatusCode);
                // the availability check connects to the site the caller names, with the service's credentials
                Assert.Equal(HttpStatusCode.Unauthorized, (await api.Anonymous.GetAsync("api/webhooks/checkavailability?siteUrl=http://127.0.0.1:8089/sites/none")).StatusCode);

                // SharePoint checks a new webhook address by posting a validation token, which must come back as it is.
                var validation = await api.Anonymous.PostAsync("api/webhooks/subscribe?validationtoken=token-42", ApiServer.Json(""));
                // With a validationtoken in the query, the route echoes the token as plain text
                // with 200.
                Assert.Equal(HttpStatusCode.OK, validation.StatusCode);
                Assert.Equal("token-42", await validation.Content.ReadAsStringAsync());
            }
        }

        /// <summary>
        /// A stored user error survives a GET on its route and is removed by a DELETE on the same
        /// route.
        /// </summary>
        [Fact]
        public async Task AnInitializationErrorIsDeletedByADeleteRequestAndNotByAGet()
        {
            // Seeded straight into the database so the test controls its Id.
            var error = new UserError { TenantId = Guid.NewGuid().ToString(), CalculationId = 1, ErrorMessage = "Init failed" };
            using (var context = new NotificationsContext())
            {
                context.UserErrors.Add(error);
                context.SaveChanges();
            }
            // Opens a new context on every call, so the answer reflects the database and not
            // entities held by an earlier context.
            bool Stored() { using (var context = new NotificationsContext()) return context.UserErrors.Any(e => e.Id == error.Id); }

            using (var api = new ApiServer())
            {
                // Only checks that the GET leaves the row in place; its answer is not read.
                await api.Client.GetAsync("api/triggered-action/errors/" + error.Id);
                Assert.True(Stored());
                var deleted = await api.Client.DeleteAsync("api/triggered-action/errors/" + error.Id);
                // The DELETE answers Result true and the row is gone.
                Assert.Equal(true, (bool)Newtonsoft.Json.Linq.JObject.Parse(await deleted.Content.ReadAsStringAsync())["Result"]);
                Assert.False(Stored());
            }
        }

        /// <summary>
        /// A webhook notification posted without a key is queued as a WebHookDataMessageHandler
        /// message that carries its clientState.
        /// </summary>
        [Fact]
        public async Task WebHookNotificationIsQueuedWithItsClientState()
        {
            using (var api = new ApiServer())
            {
                ApiServer.Drain(Queue);
                var clientState = Guid.NewGuid().ToString();
                // Payload in the shape SharePoint posts, with a clientState unique to this run so
                // the message can be singled out.
                var notification = "{\"value\":[{\"subscriptionId\":\"s1\",\"clientState\":\"" + clientState + "\",\"resource\":\"r1\",\"tenantId\":\"t1\"}]}";
                var answer = await api.Anonymous.PostAsync("api/webhooks/subscribe", ApiServer.Json(notification));
                Assert.Equal(HttpStatusCode.OK, answer.StatusCode);

                // Exactly one queued message must carry this client state.
                var message = ApiServer.Drain(Queue).OfType<NotificationsQueueMessage>()
                    .Single(m => m.MessageData.TryGetValue("ClientStateKey", out var value) && (string)value == clientState);
                Assert.IsType<WebHookDataMessageHandler>(message.MessageHandler);
            }
        }

        /// <summary>
        /// A remote item event is queued with the client state taken from the list's event receiver
        /// name.
        /// </summary>
        [Fact]
        public void RemoteItemEventIsQueuedWithItsListsClientState()
        {
            var listId = Guid.NewGuid();
            // The receiver name SPBots#orders-state yields the client state orders-state, the part
            // after '#', as the check below expects.
            var webUrl = CSOM.TestSite.Create(@"{ 'Webs': [ { 'Title': 'Shop', 'Lists': [ { 'Title': 'Orders', 'Id': '" + listId +
                @"', 'EventReceivers': [ { 'ReceiverName': 'SPBots#orders-state', 'EventType': 10001 } ] } ] } ] }");
            // Called before the event so the drain below sees only the event's message.
            ApiServer.Drain(Queue);

            // Calls the receiver directly rather than through the API; only the list id and web
            // URL are supplied.
            new RemoteEventReciever().ProcessOneWayEvent(new SPRemoteEventProperties
            {
                ItemEventProperties = new SPRemoteItemEventProperties { ListId = listId, WebUrl = webUrl }
            });

            // The event must have queued exactly one message carrying the client state
            // orders-state.
            var message = ApiServer.Drain(Queue).OfType<NotificationsQueueMessage>()
                .Single(m => m.MessageData.TryGetValue("ClientStateKey", out var value) && (string)value == "orders-state");
            Assert.IsType<WebHookDataMessageHandler>(message.MessageHandler);
        }
    }
}
