using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using zenririx.Common.Queue.QueueMessage;
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.WebJob.QueueMessages;
using zenririx.SPNotifications.WebJob.QueueMessages.QueueMessageHandlers.Calculations;

namespace zenririx.Tests.API
{
    /// <summary>
    /// Calculations through the API's routing: a configuration is created, found by the list listing, read back by its
    /// id and its init message (inside the sequence the create sends) is taken from the notifications queue.
    /// </summary>
    [Collection("NotificationsQueue")]
    public class CalculationsApiTests
    {
        private static object Lists(string webUrl, string source, string target, int typeId = 1) => new
        {
            TenantId = Guid.NewGuid(), SolutionId = Guid.NewGuid(), WebUrl = webUrl, TypeId = typeId,
            SourceListUrl = webUrl + "/Lists/" + source, SourceListId = Guid.NewGuid(), SourceColumnName = source + "Amount", SourceColumnType = "Number",
            TargetListUrl = webUrl + "/Lists/" + target, TargetListId = Guid.NewGuid(), TargetColumnName = target + "Amount"
        };

        /// <summary>Creates through the route, finds the new id by the listing of the target list, reads it back and finds its init message.</summary>
        private static async Task<(JObject Model, NotificationsQueueMessage Init)> CreateAndReadBack(string route, CalculationType type, JObject body, string dataKey)
        {
            using (var api = new ApiServer())
            {
                Assert.Equal(HttpStatusCode.OK, (await api.Client.PostAsync(route, ApiServer.Json(body.ToString()))).StatusCode);

                var listing = JArray.Parse(await api.Client.GetStringAsync(
                    $"api/calculations/configurations?solutionId={body["SolutionId"]}&webUrl={Uri.EscapeDataString((string)body["WebUrl"])}&listId={body["TargetListId"]}"));
                var id = (int)Assert.Single(listing)["CalculationId"];
                var model = await api.GetAsync($"api/calculations/{type}/configuration/{id}");

                Assert.Equal(id, (int)model["Id"]);
                return (model, Queued(dataKey, id).Single());
            }
        }

        /// <summary>The messages for the configuration id taken from the notifications queue (a sequence's inner ones too).</summary>
        private static NotificationsQueueMessage[] Queued(string dataKey, int id) =>
            ApiServer.Drain(ConfigurationManager.AppSettings["QueueName"]).OfType<NotificationsQueueMessage>()
                .Where(m => m.MessageData.TryGetValue(dataKey, out var value) && Convert.ToInt32(value) == id).ToArray();

        [Fact]
        public async Task AggregationIsStoredAndItsCreateMessageQueued()
        {
            var body = JObject.FromObject(Lists("http://127.0.0.1/sites/agg-" + Guid.NewGuid().ToString("N"), "Orders", "Customers", 2));
            body["Filter"] = "<Eq><FieldRef Name='Status'/><Value Type='Text'>Open</Value></Eq>";

            var (model, init) = await CreateAndReadBack("api/aggregations/configuration", CalculationType.Aggregation, body, "AggregationId");

            Assert.Equal(2, (int)model["TypeId"]);
            Assert.Equal("CustomersAmount", (string)model["TargetColumnName"]);
            Assert.Equal((string)body["Filter"], (string)model["Filter"]);
            Assert.Equal((string)body["SolutionId"], (string)model["SolutionId"]);
            Assert.IsType<AggreagtionMessageHandler>(init.MessageHandler);
            Assert.Equal(ActionType.CreateAggregation, init.MessageHandler.Type);
        }

        [Fact]
        public async Task CalculatedExpressionIsStoredWithItsCodeAndItsDeploymentQueued()
        {
            var webUrl = "http://127.0.0.1/sites/expr-" + Guid.NewGuid().ToString("N");
            var body = JObject.FromObject(new
            {
                TenantId = Guid.NewGuid(), SolutionId = Guid.NewGuid(), WebUrl = webUrl, Expression = "[Price] * [Quantity]",
                TargetListUrl = webUrl + "/Lists/Orders", TargetListId = Guid.NewGuid(), TargetColumnName = "Total", TargetColumnType = "Number"
            });

            var (model, init) = await CreateAndReadBack("api/expressions/configuration", CalculationType.CalculatedExpression, body, "ExpressionId");

            Assert.Equal("[Price] * [Quantity]", (string)model["Expression"]);
            Assert.Equal("Number", (string)model["TargetColumnType"]);
            Assert.IsType<CalculatedExpressionMessageHandler>(init.MessageHandler);
            Assert.Equal(ActionType.InvokeCalculatedExpressionDeployment, init.MessageHandler.Type);
        }

        [Fact]
        public async Task MetadataInheritanceIsStoredAndItsDeploymentQueued()
        {
            var body = JObject.FromObject(Lists("http://127.0.0.1/sites/mim-" + Guid.NewGuid().ToString("N"), "Projects", "Documents"));
            body["TargetLookupColumnName"] = "Project";

            var (model, init) = await CreateAndReadBack("api/metadata/configuration", CalculationType.MetadataInheritance, body, "MetadataId");

            Assert.Equal("Project", (string)model["TargetLookupColumnName"]);
            Assert.Equal("DocumentsAmount", (string)model["TargetColumnName"]);
            Assert.IsType<MetadataMessageHandler>(init.MessageHandler);
            Assert.Equal(ActionType.InvokeMetadataDeployment, init.MessageHandler.Type);
        }

        [Fact]
        public async Task DisableIsRefusedForAnotherSolutionAndQueuesTheUninstallForItsOwn()
        {
            var body = JObject.FromObject(Lists("http://127.0.0.1/sites/off-" + Guid.NewGuid().ToString("N"), "Projects", "Tasks"));
            var (model, _) = await CreateAndReadBack("api/metadata/configuration", CalculationType.MetadataInheritance, body, "MetadataId");
            var id = (int)model["Id"];
            using (var api = new ApiServer())
            {
                var refused = await api.Client.PostAsync("api/calculations/disable", ApiServer.Json(new { Id = id, CalculationType = CalculationType.MetadataInheritance, SolutionId = Guid.NewGuid() }));
                Assert.Equal(HttpStatusCode.InternalServerError, refused.StatusCode);
                Assert.Empty(Queued("MetadataId", id));

                var disabled = await api.Client.PostAsync("api/calculations/disable", ApiServer.Json(new { Id = id, CalculationType = CalculationType.MetadataInheritance, SolutionId = body["SolutionId"] }));
                Assert.Equal(HttpStatusCode.OK, disabled.StatusCode);
                Assert.Equal(ActionType.DeleteMetaditaAndUninstallByForce, Queued("MetadataId", id).Single().MessageHandler.Type);
                var state = (await api.GetAsync($"api/calculations/MetadataInheritance/configuration/{id}"))["StateInfo"];
                Assert.True((bool)state["Disabling"]);
                Assert.True((bool)state["DoNotSendEmailOnDisable"]);
            }
        }

        [Fact]
        public async Task DeleteIsRefusedForAnotherSolution()
        {
            var body = JObject.FromObject(Lists("http://127.0.0.1/sites/del-" + Guid.NewGuid().ToString("N"), "Projects", "Tasks"));
            var (model, _) = await CreateAndReadBack("api/metadata/configuration", CalculationType.MetadataInheritance, body, "MetadataId");
            var id = (int)model["Id"];
            using (var api = new ApiServer())
            {
                var delete = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Delete, "api/calculations/configuration")
                {
                    Content = ApiServer.Json(new { Id = id, CalculationType = CalculationType.MetadataInheritance, SolutionId = Guid.NewGuid() })
                };
                Assert.Equal(HttpStatusCode.InternalServerError, (await api.Client.SendAsync(delete)).StatusCode);
                Assert.Empty(Queued("MetadataId", id));
            }
        }

        [Fact]
        public async Task VerifyLoopsFindsAnAggregationWritingWhatAStoredOneReads()
        {
            var webUrl = "http://127.0.0.1/sites/loop-" + Guid.NewGuid().ToString("N");
            var stored = JObject.FromObject(Lists(webUrl, "Orders", "Customers"));
            using (var api = new ApiServer())
            {
                // Stored: Orders.OrdersAmount -> Customers.CustomersAmount. Checked: Customers.CustomersAmount -> Orders.OrdersAmount.
                Assert.Equal(HttpStatusCode.OK, (await api.Client.PostAsync("api/aggregations/configuration", ApiServer.Json(stored.ToString()))).StatusCode);
                var reverse = JObject.FromObject(Lists(webUrl, "Customers", "Orders"));
                var onward = JObject.FromObject(Lists(webUrl, "Customers", "Invoices"));
                reverse["TenantId"] = onward["TenantId"] = stored["TenantId"];

                var loop = await api.PostAsync("api/aggregations/verifyloops", reverse.ToString());
                var free = await api.PostAsync("api/aggregations/verifyloops", onward.ToString());

                Assert.True((bool)loop["HasLoop"]);
                Assert.Equal(2, ((JArray)loop["ModelsInLoop"]).Count);
                Assert.False((bool)free["HasLoop"]);
            }
            ApiServer.Drain(ConfigurationManager.AppSettings["QueueName"]);
        }

        [Fact]
        public async Task EvaluateWithABodyThatIsNoRequestAnswersBadRequest()
        {
            using (var api = new ApiServer())
            {
                var response = await api.Client.PostAsync("api/expressions/evaluate", ApiServer.Json("\"not a request\""));

                Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
                Assert.Contains("Argument can't be null", await response.Content.ReadAsStringAsync());
            }
        }
    }
}
