using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using Xunit;
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPApps.Common.ServerActions.Json;
using zenririx.Tests.CSOM;

namespace zenririx.Tests.Actions
{
    /// <summary>
    /// HTTP, mail v2, store-file, Autodesk and "get" actions of part 002, run by FlowRun on item 1 ('A', Open) of
    /// TestSite.Tasks; a probe step after the action takes its outputs. Outside services are a listener on 127.0.0.1.
    /// </summary>
    public class HttpActionsTests
    {
        /// <summary>Data of an action type from its settings (an anonymous object), as a flow stores them, read through ActionSerializer.</summary>
        static BaseActionData Data(string type, object settings)
        {
            var data = ActionSerializer.Deserialize(JsonConvert.SerializeObject(settings));
            Assert.Equal("zenririx.SPApps.Common.ServerActions.Actions." + type, data.GetType().FullName);
            return data;
        }

        /// <summary>Runs the action on item 1 of the site, then a probe step that takes the action's outputs.</summary>
        static Dictionary<string, object> Outputs(string site, BaseActionData action)
        {
            var probe = new Probe { Title = "Probe", type = "Action", Type = "SET_VARIABLE", Of = action.InternalName };
            var run = FlowRun.Run(site, 1, action, probe);
            Assert.True(run.Succeeded, run.ToString());
            return probe.Outputs;
        }

        [Fact]
        public void StartPowerAutomateFlowPostsTheBodyAndOutputsTheReply()
        {
            using (var flow = new Listener(0, r => "{\"runId\":\"r-1\",\"steps\":[1,2]}"))
            {
                var site = FlowRun.NewSite();
                var outputs = Outputs(site, Data("StartPowerAutomateFlow.StartPowerAutomateFlowActionData", new { ActionType = "START_POWER_AUTOMATE_FLOW",
                    type = "Action", Title = "Flow", InternalName = "Flow", URL = flow.Url + "flows/7/run", JSONBody = "Task {{Title}}" }));
                var request = flow.Requests.Single();
                Assert.Equal("POST /flows/7/run \"Task A\"", request.Method + " " + request.Path + " " + request.Body);
                Assert.StartsWith("application/json", request.Headers["Content-Type"]);
                var reply = (IDictionary<string, object>)outputs["ResponseBody"];
                Assert.Equal("r-1", reply["runId"]);
                Assert.Equal(new object[] { 1L, 2L }, ((IEnumerable<object>)reply["steps"]).ToArray());
            }
        }

        [Fact]
        public void HttpRequestSendsNothingToAnAddressThatIsNotHttps()
        {
            using (var server = new Listener(0, r => "{}"))
            {
                var call = Data("HTTPRequest.HTTPRequestActionData", new { ActionType = "HTTP_REQUESTS", type = "Action", Title = "Call",
                    Url = server.Url + "api?task={{Title}}", RequestType = "POST", Data = "{{Status}}", Headers = new[] { new { Key = "X-Task", Value = "{{Title}}" } } });
                var run = FlowRun.Run(FlowRun.NewSite(), 1, call);
                Assert.False(run.Succeeded);
                Assert.Contains("Http Uri scheme is not allowed", run.ToString());
                Assert.Empty(server.Requests);
            }
        }

        [Fact]
        public void GetItemsOutputsTheItemsOfTheCamlQueryAndTheirTable()
        {
            var site = FlowRun.NewSite();
            var outputs = Outputs(site, Data("GetItems.GetItemsActionData", new { ActionType = "GET_ITEMS", type = "Action", Title = "Get", InternalName = "Get",
                ListUrl = FlowRun.TasksUrl(site), ListUrlType = "CURRENTSITE", CAMLQuery = "<View><Query><Where><And><Geq><FieldRef Name=\"Score\" /><Value Type=\"Number\">5</Value></Geq>" +
                "<Neq><FieldRef Name=\"Status\" /><Value Type=\"Choice\">Gone</Value></Neq></And></Where>" +
                "<OrderBy><FieldRef Name=\"Score\" Ascending=\"FALSE\" /></OrderBy></Query><ViewFields><FieldRef Name=\"Title\" /><FieldRef Name=\"Score\" /></ViewFields></View>" }));
            Assert.Equal(new[] { "B", "A" }, ((object[])outputs["Items"]).Select(i => ((IDictionary<string, object>)i)["Title"]));
            Assert.Equal("<table><tr><th>Title</th><th>Score</th></tr><tr><td>B</td><td>9</td></tr><tr><td>A</td><td>5</td></tr></table>", outputs["HtmlTable"]);
        }

        [Fact]
        public void StoreFileSavesTheEvaluatedContentIntoTheLibraryFolder()
        {
            var site = FlowRun.NewSite();
            var docs = new Uri(site).AbsolutePath + "/Shared Documents";
            var outputs = Outputs(site, Data("StoreFile.StoreFileActionData", new { ActionType = "STORE_FILE", type = "Action", Title = "Store", InternalName = "Store",
                ListUrl = docs, ListUrlType = "CURRENTSITE", SourceType = "CONTENT", Source = "Notes of {{Title}}", TargetFolder = "Reports", FileName = "notes {{Title}}" }));
            Assert.Equal(docs + "/Reports/notes A.txt", outputs["ServerRelativeUrl"]);
            using (var ctx = new ClientContext(site))
            {
                var text = ctx.Web.GetFileByServerRelativeUrl(docs + "/Reports/notes A.txt").OpenBinaryStream();
                ctx.ExecuteQuery();
                Assert.Equal("Notes of A", new StreamReader(text.Value).ReadToEnd());
            }
        }

        [Fact]
        public void StoreFileCopiesAFileOfTheSiteNamedByItsPathButNoneOfAnotherSite()
        {
            var site = FlowRun.NewSite();
            var docs = new Uri(site).AbsolutePath + "/Shared Documents";
            using (var ctx = new ClientContext(site))
            {
                ctx.Web.GetFolderByServerRelativeUrl(docs).Files.Add(new FileCreationInformation { Url = "plan.txt", Content = Encoding.UTF8.GetBytes("the plan") });
                ctx.ExecuteQuery();
            }
            BaseActionData Store(string source) => Data("StoreFile.StoreFileActionData", new { ActionType = "STORE_FILE", type = "Action", Title = "Store",
                InternalName = "Store", ListUrl = docs, ListUrlType = "CURRENTSITE", SourceType = "FILEPATH", Source = source, TargetFolder = "Copies", FileName = "{{Title}}" });
            Assert.Equal(docs + "/Copies/A.txt", Outputs(site, Store("Shared Documents/plan.txt"))["ServerRelativeUrl"]);
            var run = FlowRun.Run(site, 1, Store("/sites/elsewhere/Shared Documents/plan.txt"));
            Assert.False(run.Succeeded);
            Assert.Contains("Reading files is allowed only within the site current action runs", run.ToString());
        }

        [Fact]
        public void SendMailV2SendsThroughTheSiteWithLoginsResolvedAndLinksMadeAbsolute()
        {
            var site = FlowRun.NewSite();
            var outputs = Outputs(site, Data("SendMailV2.SendMailV2ActionData", new { ActionType = "SEND_MAIL_V2", type = "Action", Title = "Mail", InternalName = "Mail",
                To = "anna@contoso.com; i:0#.f|membership|bob@contoso.com", CC = "Carl <carl@contoso.com>", BCC = "audit@contoso.com", ReplyTo = "flows@contoso.com",
                Subject = "Task {{Title}}", Body = "<a href=\"/sites/x/task.aspx\">{{Status}}</a>", Attachments = "none" }));
            var sent = Microsoft.SharePoint.Client.StandIn.SiteStore.Open(site).SentMails.Single();
            Assert.Equal(new[] { "anna@contoso.com", "bob@contoso.com" }, sent["To"].ToObject<string[]>());
            Assert.Equal(new[] { "carl@contoso.com" }, sent["CC"].ToObject<string[]>());
            Assert.Equal("flows@contoso.com", (string)sent["From"]);
            Assert.Equal("Task A", (string)sent["Subject"]);
            Assert.Equal("<a href=\"http://127.0.0.1:8089/sites/x/task.aspx\">Open</a>", (string)sent["Body"]);
            Assert.Equal(" <anna@contoso.com>,  <bob@contoso.com>", outputs["To"]);
        }

        [Fact]
        public void SendMailV2ThatFailsSendsTheFailureNoticeToTheFallbackRecipients()
        {
            var site = FlowRun.NewSite();
            var run = FlowRun.Run(site, 1, Data("SendMailV2.SendMailV2ActionData", new { ActionType = "SEND_MAIL_V2", type = "Action", Title = "Mail",
                To = "not an address", CC = "carl@contoso.com", BCC = "audit@contoso.com", ReplyTo = "flows@contoso.com", Subject = "Task {{Title}}", Body = "Hi",
                Attachments = "none", Fallback = "admin@contoso.com" }));
            Assert.False(run.Succeeded);
            var notice = Microsoft.SharePoint.Client.StandIn.SiteStore.Open(site).SentMails.Single();
            Assert.Equal(new[] { "admin@contoso.com" }, notice["To"].ToObject<string[]>());
            Assert.Equal("Send Mail Failure Notification: Task A", (string)notice["Subject"]);
            Assert.Contains("To: Message error: not an address", (string)notice["Body"]);
        }

        [Fact]
        public void GetUserProfileAndSPGroupsOutputTheUsersProfileAndTheUsersOwnGroups()
        {
            var site = TestSite.Create(TestSite.Tasks.Replace("'Email': 'anna@contoso.com' }", "'Email': 'anna@contoso.com', 'Profile': { 'Department': 'Sales' } }," +
                " { 'Id': 10, 'LoginName': 'i:0#.f|membership|bob@contoso.com', 'Title': 'Bob', 'Email': 'bob@contoso.com' }," +
                " { 'Id': 8, 'IsGroup': true, 'Title': 'Crew', 'LoginName': 'Crew', 'Members': [ 7 ] }, { 'Id': 9, 'IsGroup': true, 'Title': 'Reviewers', 'LoginName': 'Reviewers', 'Members': [ 7 ] }," +
                " { 'Id': 11, 'IsGroup': true, 'Title': 'Office', 'LoginName': 'Office', 'Members': [ 10 ] }"));
            var profile = Outputs(site, Data("GetUserProfile.GetUserProfileActionData", new { ActionType = "USER_PROFILE_GET", type = "Action", Title = "Profile",
                InternalName = "Profile", User = "i:0#.f|membership|anna@contoso.com" }));
            var properties = (IDictionary<string, string>)profile["UserProfile"];
            Assert.Equal(new[] { "Anna", "Sales" }, new[] { properties["PreferredName"], properties["Department"] });
            BaseActionData Groups(string user) => Data("GetUserSPGroups.GetUserSPGroupsActionData", new { ActionType = "USER_SP_GROUPS_GET", type = "Action",
                Title = "Groups", InternalName = "Groups", User = user });
            Assert.Equal(new[] { "Crew" }, (string[])Outputs(site, Groups("anna@contoso.com"))["UserGroups"]); // Reviewers left out
            Assert.Equal(new[] { "Office" }, (string[])Outputs(site, Groups("bob@contoso.com"))["UserGroups"]);
        }

        [Fact]
        public void GetSiteAssociatedGroupsOutputsTheGroupsOfTheSiteNamedByItsUrl()
        {
            var other = TestSite.Create(TestSite.Tasks.Replace("'Title': 'Projects'", "'Title': 'Archive'"));
            var outputs = Outputs(FlowRun.NewSite(), Data("GetSiteAssociatedGroups.GetSiteAssociatedGroupsActionData", new { ActionType = "SITE_ASSOCIATED_GROUPS_GET",
                type = "Action", Title = "Associated", InternalName = "Associated", SiteUrl = new Uri(other).AbsolutePath, SiteUrlType = "ONANYSITE" }));
            Assert.Equal(new[] { "Archive Owners", "Archive Members", "Archive Visitors" },
                new[] { "Owners", "Members", "Visitors" }.Select(g => (string)outputs[g].GetType().GetProperty("Name").GetValue(outputs[g])));
        }

        [Fact]
        public void UploadFileToAutodeskCreatesTheBucketUploadsTheFileAndStartsTheTranslation()
        {
            var pdf = Convert.ToBase64String(Encoding.ASCII.GetBytes("%PDF-1.4 plan"));
            var site = TestSite.Create(TestSite.Tasks.Replace("{ 'Title': 'Documents', 'BaseTemplate': 101, 'Url': 'Shared Documents' }",
                "{ 'Title': 'Drawings', 'BaseTemplate': 101, 'Url': 'Drawings', 'Fields': [ { 'InternalName': 'File_x0020_Type', 'Type': 'Text' } ], 'Items': [ " +
                "{ 'Id': 1, 'Values': { 'FileLeafRef': 'plan.pdf', 'File_x0020_Type': 'application/pdf' }, 'Content': '" + pdf + "' } ] }"));
            byte[] uploaded = null;
            using (var autodesk = new Listener(8397, r =>
            {
                switch (r.Method + " " + r.Path.Split('?')[0])
                {
                    case "POST /authentication/v2/token": return "{\"access_token\":\"tok-1\",\"expires_in\":3600}";
                    case "GET /oss/v2/buckets/plans-7/details": return null;
                    case "POST /oss/v2/buckets": return "{\"bucketKey\":\"plans-7\"}";
                    case "GET /oss/v2/buckets/plans-7/objects/plan.pdf/signeds3upload": return "{\"uploadKey\":\"up-1\",\"urls\":[\"http://127.0.0.1:8397/s3/part-1\"]}";
                    case "PUT /s3/part-1": uploaded = Encoding.ASCII.GetBytes(r.Body); return "";
                    case "POST /oss/v2/buckets/plans-7/objects/plan.pdf/signeds3upload": return "{\"objectId\":\"urn:adsk.objects:os.object:plans-7/plan.pdf\"}";
                    case "POST /modelderivative/v2/designdata/job": return "{\"result\":\"created\",\"urn\":\"dXJu\"}";
                    default: return null;
                }
            }))
            {
                var outputs = Outputs(site, Data("Autodesk.UploadFileToAutodeskActionData", new { ActionType = "UPLOAD_FILE_TO_AUTODESK", type = "Action",
                    Title = "Upload", InternalName = "Upload", ListUrl = new Uri(site).AbsolutePath + "/Drawings", ListUrlType = "CURRENTSITE", ListItemId = "1",
                    ClientId = "id", ClientSecret = "secret", Bucket = "Plans-7", RetentionPolicy = "transient" }));
                Assert.Equal("%PDF-1.4 plan", Encoding.ASCII.GetString(uploaded));
                Assert.Equal("{\"bucketKey\":\"plans-7\",\"policyKey\":\"transient\"}", autodesk.Requests.Single(r => r.Method == "POST" && r.Path == "/oss/v2/buckets").Body);
                Assert.All(autodesk.Requests.Where(r => r.Path.StartsWith("/oss")), r => Assert.Equal("Bearer tok-1", r.Headers["Authorization"]));
                Assert.Contains("\"urn\":\"" + Convert.ToBase64String(Encoding.UTF8.GetBytes("urn:adsk.objects:os.object:plans-7/plan.pdf")).TrimEnd('=') + "\"",
                    autodesk.Requests.Last().Body);
                Assert.Equal("urn:adsk.objects:os.object:plans-7/plan.pdf dXJu", outputs["AutodeskFileID"] + " " + outputs["AutodeskFileManifestURN"]);
            }
        }

        /// <summary>A step that takes the outputs an earlier step published under its internal name.</summary>
        sealed class Probe : BaseActionData
        {
            public string Of;
            public Dictionary<string, object> Outputs;
            public override BaseAction GetExecutor(zenririx.SPApps.Common.ServerActions.ActionsRunner.ExecuteActionsRunnerData runnerData) => new Taker(this, runnerData);

            sealed class Taker : BaseAction
            {
                readonly Probe probe;
                public Taker(Probe probe, zenririx.SPApps.Common.ServerActions.ActionsRunner.ExecuteActionsRunnerData runnerData) : base(probe, runnerData) { this.probe = probe; }
                protected override Task ExecuteActionAsync(ListItem item, List<zenririx.SPApps.Common.ServerExpressions.ExpressionEvaluationResult> results)
                {
                    probe.Outputs = (Dictionary<string, object>)ContextData.ActionsOutput.getValue(probe.Of, null);
                    return Task.CompletedTask;
                }
            }
        }

        /// <summary>A small HTTP server on 127.0.0.1: records each request and answers with reply(request) as JSON (null: 404).</summary>
        internal sealed class Listener : IDisposable
        {
            public sealed class Request
            {
                public string Method, Path, Body;
                public Dictionary<string, string> Headers;
            }

            readonly HttpListener listener = new HttpListener();
            public readonly List<Request> Requests = new List<Request>();
            public readonly string Url;

            public Listener(int port, Func<Request, string> reply)
            {
                if (port == 0)
                {
                    var probe = new TcpListener(IPAddress.Loopback, 0);
                    probe.Start();
                    port = ((IPEndPoint)probe.LocalEndpoint).Port;
                    probe.Stop();
                }
                Url = "http://127.0.0.1:" + port + "/";
                listener.Prefixes.Add(Url);
                listener.Start();
                Task.Run(() =>
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext ctx;
                        try { ctx = listener.GetContext(); } catch { return; }
                        var request = new Request
                        {
                            Method = ctx.Request.HttpMethod,
                            Path = ctx.Request.Url.PathAndQuery,
                            Headers = ctx.Request.Headers.AllKeys.ToDictionary(k => k, k => ctx.Request.Headers[k], StringComparer.OrdinalIgnoreCase),
                            Body = new StreamReader(ctx.Request.InputStream).ReadToEnd()
                        };
                        lock (Requests) Requests.Add(request);
                        var answer = reply(request);
                        var bytes = Encoding.UTF8.GetBytes(answer ?? "{}");
                        ctx.Response.StatusCode = answer == null ? 404 : 200;
                        ctx.Response.ContentType = "application/json";
                        ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        ctx.Response.Close();
                    }
                });
            }

            public void Dispose() => listener.Close();
        }
    }
}
