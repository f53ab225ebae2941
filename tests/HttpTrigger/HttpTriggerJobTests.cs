/*
 * Runs the HTTP trigger job end to end. A triggered action and its flow are stored, and a request
 * for it is either stored directly or posted to the API; Functions.Run is then called as its timer
 * would until the request row is finished. The flow's first step receives the request, the next
 * adds an Orders item from the body, and any extra steps follow. The tests then check the request
 * row, the request's file on disk, the Orders list and the single history log.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Microsoft.SharePoint.Client;
using Xunit;
using zenririx.Common.ServiceData.Calculations;
using zenririx.Common.ServiceData.Diagnostics;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.History;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions.DataJson;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions.HttpTrigger;
using zenririx.SPNotifications.HttpTriggerWebJob;
using zenririx.Tests.API;
using zenririx.Tests.CSOM;

namespace zenririx.Tests.HttpTrigger
{
    /// <summary>
    /// Part 006 as its start runs it: Functions.Run claims an HttpTriggerActions row (as the API's HTTP trigger endpoint
    /// stores it) for this instance and runs its triggered action's flow in the background on the SharePoint stand-in.
    /// </summary>
    [Collection("HttpTriggerActions")] // Functions.Run claims any waiting HttpTriggerActions row: tests that store such rows share this collection
    public class HttpTriggerJobTests
    {
        // The processor runs only requests claimed by the instance id it reads from this environment variable (its name
        // is hidden: the placeholder of Settings.GetString); the job claims with AppConfig.TimerJob.InstanceId.
        static HttpTriggerJobTests() => Environment.SetEnvironmentVariable("GetString(-300279324)", AppConfig.TimerJob.InstanceId);

        /// <summary>
        /// The Orders list in the site JSON gets this Id, so the triggered action's TargetListId
        /// matches it.
        /// </summary>
        static readonly Guid OrdersId = new Guid("3d1f0a52-6a3e-4c1b-9a57-0f2b8e6c4d10");

        /// <summary>A site with an Orders list and a triggered action on it (web-trigger key "order-key"): the HTTP trigger
        /// step, then an order added from the body, then the given steps (a url '~/...' is of the site).</summary>
        static (string site, TriggeredAction action) NewTriggeredAction(bool disabled, params string[] steps)
        {
            // Documents, at Shared Documents, is the library the file-storing step writes to.
            var site = TestSite.Create("{ 'Webs': [ { 'Title': 'Shop', 'Lists': [ { 'Title': 'Orders', 'Url': 'Lists/Orders', 'Id': '" + OrdersId +
                "', 'Fields': [ { 'InternalName': 'Amount', 'Type': 'Number' } ] }, { 'Title': 'Documents', 'BaseTemplate': 101, 'Url': 'Shared Documents' } ] } ] }");
            // The Add step takes customer and amount from the request body parsed as JSON. A
            // quoted url starting with '~/' in an extra step has that prefix replaced by the
            // site's path.
            var flow = new[] { "{'ActionType':'HTTP_TRIGGER','type':'Action','Title':'Request','InternalName':'Request'}",
                "{'ActionType':'ADD_LIST_ITEM','type':'Action','Title':'Add','ListUrl':'" + new Uri(site).AbsolutePath + "/Lists/Orders','ListUrlType':'CURRENTSITE'," +
                "'Folder':'','ContentTypeId':'0x01','FieldsData':{'Title':'={{[[@Actions.Request.RequestBodyJSON]]}}.customer','Amount':'={{[[@Actions.Request.RequestBodyJSON]]}}.amount'}}" }.Concat(steps.Select(step => step.Replace("'~/", "'" + new Uri(site).AbsolutePath + "/")));
            // DataJSON's APIKey is the key the web-trigger endpoint checks, and each step becomes
            // an executing configuration ordered by its index. Single quotes turn into double
            // quotes, so the \' around X-Shop in a step ends up as an escaped double quote in the
            // stored JSON.
            var action = new TriggeredAction
            {
                Title = "Order from the shop", WebUrl = site, TargetListUrl = "Lists/Orders", TargetListId = OrdersId,
                DataJSON = new TriggeredActionJsonDataModel { APIKey = "order-key" }.Serialize(),
                TenantId = Guid.NewGuid(), SolutionId = Guid.NewGuid(), ReferenceId = Guid.NewGuid(), Disabled = disabled,
                Info = new InfoModel { InitializationCompleted = true }.ToJson(), CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow,
                ExecutingConfigurations = flow.Select((json, i) => new TriggeredActionExecutingConfigurations
                    { Title = "Step " + i, Order = i, ActionConfigurationInfo = json.Replace('\'', '"') }).ToList()
            };
            using (var uow = new UnitOfWork())
            {
                uow.TriggeredActionsRepository.Insert(action);
                uow.Save();
            }
            return (site, action);
        }

        /// <summary>Stores the request with its body and files (written to the file provider's folder); its id.</summary>
        static int Request(TriggeredAction action, string body, out string file)
        {
            var data = new HttpTriggerActionJsonDataModel { RequestBody = body, RequestFilesContainerId = Guid.NewGuid() };
            data.RequestHeaders["Content-Type"] = "application/json";
            data.RequestFiles.Add(new RequestFileRef { Name = "order.txt", Size = 3 });
            // The path is built from the configured storage folder, then a folder per ReferenceId,
            // then one per container id; the three bytes written match the Size given.
            file = Path.Combine(AppConfig.HttpTriggerLocalStorageFilesPath, "Reference_" + action.ReferenceId, "Reference_" + data.RequestFilesContainerId, "order.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            System.IO.File.WriteAllText(file, "abc");
            using (var uow = new UnitOfWork())
            {
                // Add stores the serialized request under the action's tenant and id, where a
                // later Functions.Run can claim it.
                var request = uow.HttpTriggerActionsRepository.Add(action.TenantId, action.Id, data.Serialize());
                uow.Save();
                return request.Id;
            }
        }

        /// <summary>Runs the job as its timer does until the request is finished; the request's row.</summary>
        static HttpTriggerAction RunJobUntilDone(int requestId, StringWriter log)
        {
            // At most 120 rounds of a run plus a half-second pause, about a minute of waiting,
            // before the timeout reports the collected log.
            for (var i = 0; i < 120; i++)
            {
                Functions.Run(log);
                System.Threading.Thread.Sleep(500);
                using (var db = new NotificationsContext())
                {
                    // Raw SQL returns the row whatever its IsDeleted, and a completed request is
                    // marked deleted.
                    var row = db.Database.SqlQuery<HttpTriggerAction>("SELECT * FROM HttpTriggerActions WHERE Id = @p0", requestId).Single();
                    if (row.Status == ActionStatus.Completed || row.Status == ActionStatus.Failed)
                        return row;
                }
            }
            throw new TimeoutException("request " + requestId + " not finished: " + log);
        }

        [Fact]
        public void AClaimedRequestRunsItsFlowWithTheBodyIsCompletedAndItsFilesDeleted()
        {
            var (site, action) = NewTriggeredAction(false);
            var id = Request(action, "{\"customer\":\"Contoso\",\"amount\":12}", out var file);

            var row = RunJobUntilDone(id, new StringWriter());

            // Completion also marks the request deleted and removes its stored file, and the flow
            // added one order with the body's values.
            Assert.Equal(ActionStatus.Completed, row.Status);
            Assert.True(row.IsDeleted);
            Assert.False(System.IO.File.Exists(file));
            var item = Assert.Single(Orders(site));
            Assert.Equal("Contoso", item["Title"]);
            Assert.Equal(12.0, Convert.ToDouble(item["Amount"]));
            Assert.Equal(LogType.Completed, History(action).LogType);
        }

        [Fact]
        public async Task ARequestPostedToTheWebTriggerUrlRunsTheFlowOnItsBodyHeaderAndFileAndAWrongKeyOrReferenceIsRefused()
        {
            // The flow also stores the request's file in Documents, named by its header X-Shop.
            var (site, action) = NewTriggeredAction(false, "{'ActionType':'STORE_FILE','type':'Action','Title':'Store','ListUrl':'~/Shared Documents'," +
                "'ListUrlType':'CURRENTSITE','SourceType':'FILEPATH','Source':'{{[[@Actions.Request.RequestFiles]]}}','TargetFolder':''," +
                "'FileName':'={{[[@Actions.Request.RequestHeaders]]}}[\\'X-Shop\\']'}");
            // Form builds new content for each of the three posts: the JSON body part and a file
            // part named order.txt.
            MultipartFormDataContent Form() => new MultipartFormDataContent
            {
                ApiServer.Json("{\"customer\":\"Contoso\",\"amount\":12}"),
                { new ByteArrayContent(Encoding.UTF8.GetBytes("two boxes")), "file", "order.txt" }
            };
            using (var api = new ApiServer())
            {
                // A wrong key gives 401 and an unknown reference gives 404, and neither stores a
                // request row.
                var wrongKey = await api.Anonymous.PostAsync($"api/httptrigger/{action.ReferenceId}?apiKey=other-key", Form());
                Assert.Equal(HttpStatusCode.Unauthorized, wrongKey.StatusCode);
                var unknown = await api.Anonymous.PostAsync($"api/httptrigger/{Guid.NewGuid()}?apiKey=order-key", Form());
                Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
                using (var db = new NotificationsContext())
                    Assert.Empty(db.HttpTriggerActions.Where(r => r.TriggeredActionId == action.Id));

                var message = new HttpRequestMessage(HttpMethod.Post, $"api/httptrigger/{action.ReferenceId}?apiKey=order-key") { Content = Form() };
                message.Headers.Add("X-Shop", "Oslo");
                // The valid post carries the X-Shop header that the file step names the file by;
                // the response's Result is the stored request's id.
                var stored = JObject.Parse(await (await api.Anonymous.SendAsync(message)).Content.ReadAsStringAsync());

                Assert.Equal(ActionStatus.Completed, RunJobUntilDone((int)stored["Result"], new StringWriter()).Status);
            }
            var item = Assert.Single(Orders(site));
            Assert.Equal("Contoso", item["Title"]);
            using (var ctx = new ClientContext(site))
            {
                // The uploaded file is found as Oslo.txt in Shared Documents, holding the uploaded
                // text.
                var file = ctx.Web.GetFileByServerRelativeUrl(new Uri(site).AbsolutePath + "/Shared Documents/Oslo.txt").OpenBinaryStream();
                ctx.ExecuteQuery();
                Assert.Equal("two boxes", new StreamReader(file.Value).ReadToEnd());
            }
        }

        [Fact]
        public void ARequestWhoseTriggeredActionIsDisabledIsSkippedAndLogged()
        {
            // A disabled action's request still ends Completed with its file removed, but its flow
            // doesn't run: the log is an Error and no order is added.
            var (site, action) = NewTriggeredAction(true);
            var id = Request(action, "{\"customer\":\"Contoso\",\"amount\":12}", out var file);

            Assert.Equal(ActionStatus.Completed, RunJobUntilDone(id, new StringWriter()).Status);
            Assert.False(System.IO.File.Exists(file));
            var log = History(action);
            Assert.Equal(LogType.Error, log.LogType);
            Assert.Contains("GetString(-300279719)", log.DataJSON); // the hidden "disabled" text, as its placeholder
            Assert.Empty(Orders(site));
        }

        static ListItemCollection Orders(string site)
        {
            using (var ctx = new ClientContext(site))
            {
                // RecursiveAll returns items inside folders too.
                var items = ctx.Web.Lists.GetByTitle("Orders").GetItems(new Microsoft.SharePoint.Client.CamlQuery { ViewXml = "<View Scope='RecursiveAll' />" });
                ctx.Load(items);
                ctx.ExecuteQuery();
                return items;
            }
        }

        static TAHistoryLog History(TriggeredAction action)
        {
            using (var db = new NotificationsContext())
                return db.TAHistoryLogs.Single(l => l.TriggeredActionId == action.Id);
        }
    }
}
