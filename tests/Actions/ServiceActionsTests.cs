using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using zenririx.SPApps.Common.ServerActions;
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPApps.Common.ServerActions.Actions.External.Ox.AddOxProjectMember;
using zenririx.SPApps.Common.ServerActions.Actions.HTTPRequestFiles;
using zenririx.SPApps.Common.ServerActions.Actions.InitializeHttpTrigger;
using zenririx.SPApps.Common.ServerActions.Actions.Korto.Outputs;
using zenririx.SPApps.Common.ServerActions.Actions.Korto.Record.DeleteRecord;
using zenririx.SPApps.Common.ServerActions.Actions.Korto.Record.GetRecord;
using zenririx.SPApps.Common.ServerActions.Actions.Korto.Record.UploadRecord;
using zenririx.SPApps.Common.ServerActions.Actions.Korto.RecordTags.AddFieldTagToRecord;
using zenririx.SPApps.Common.ServerActions.Actions.Korto.Tag.CreateFieldTagDefinition;
using zenririx.SPApps.Common.ServerActions.HttpTrigger;
using zenririx.SPNotifications.Common.Providers;
using ExecutionContext = zenririx.SPApps.Common.ServerActions.ExecutionContext;
using Listener = zenririx.Tests.Actions.HttpActionsTests.Listener;

namespace zenririx.Tests.Actions
{
    /// <summary>
    /// Part 002's actions that call outside services (Korto, Ox, an https endpoint for files) or take an incoming HTTP request,
    /// run by FlowRun on item 1 ('A', Open) of TestSite.Tasks; the services are listeners on 127.0.0.1.
    /// </summary>
    public class ServiceActionsTests
    {
        const string Record = "{\"id\":12,\"name\":\"plan.txt\",\"version\":2.0,\"externalId\":\"A\",\"tags\":[{\"tagId\":5,\"name\":\"Status\",\"stringValue\":\"Open\"}]}";

        /// <summary>A step that runs code with the run's context and takes the outputs the step Of published.</summary>
        sealed class Hook : BaseActionData
        {
            public string Of;
            public Action<ExecutionContext> Before;
            public Dictionary<string, object> Outputs;
            public Hook() { Title = "Hook"; type = "Action"; Type = "SET_VARIABLE"; }
            public override BaseAction GetExecutor(zenririx.SPApps.Common.ServerActions.ActionsRunner.ExecuteActionsRunnerData runnerData) => new Run(this, runnerData);

            sealed class Run : BaseAction
            {
                readonly Hook hook;
                public Run(Hook hook, zenririx.SPApps.Common.ServerActions.ActionsRunner.ExecuteActionsRunnerData runnerData) : base(hook, runnerData) { this.hook = hook; }
                protected override Task ExecuteActionAsync(ListItem item, List<zenririx.SPApps.Common.ServerExpressions.ExpressionEvaluationResult> results)
                {
                    hook.Before?.Invoke(ExecutionContext);
                    if (hook.Of != null) hook.Outputs = (Dictionary<string, object>)ContextData.ActionsOutput.getValue(hook.Of, null);
                    return Task.CompletedTask;
                }
            }
        }

        /// <summary>A Korto action's data from its JSON, with the listener as tenant and an API key from the item.</summary>
        static T Korto<T>(Listener korto, string type, string json) where T : BaseActionData => FlowRun.Data<T>("{'ActionType':'" + type +
            "','type':'Action','Title':'Korto','InternalName':'K','KortoTenantUrl':'" + korto.Url + "','ApiKey':'key-{{Status}}'," + json.Substring(1));

        /// <summary>Runs the action on item 1 of the site, then takes its outputs; every request carried the API key.</summary>
        static Dictionary<string, object> Outputs(Listener korto, BaseActionData action, string site = null)
        {
            var probe = new Hook { Of = "K" };
            var run = FlowRun.Run(site ?? FlowRun.NewSite(), 1, action, probe);
            Assert.True(run.Succeeded, run.ToString());
            Assert.All(korto.Requests, r => Assert.Equal("ApiKey key-Open", r.Headers["Authorization"]));
            return probe.Outputs;
        }

        [Fact]
        public void KortoCreateFieldTagDefinitionPostsTheTagAndOutputsIt()
        {
            using (var korto = new Listener(0, r => "{\"id\":5,\"name\":\"Task A\",\"type\":1,\"valueType\":2}"))
            {
                var outputs = Outputs(korto, Korto<CreateFieldTagDefinitionActionData>(korto, "KORTO_TAG_CREATEFIELDTAG", "{'TagName':'Task {{Title}}','TagValueType':'Text'}"));
                Assert.Equal("POST /api/tags?TagName=Task+A&TagSource=&TagValueType=Text", korto.Requests.Single().Method + " " + korto.Requests.Single().Path);
                Assert.Equal("5 Task A 2", outputs["TagId"] + " " + outputs["TagName"] + " " + outputs["TagValueType"]);
            }
        }

        [Fact]
        public void KortoAddFieldTagToRecordPostsTheTagValueAndOutputsTheFirstRecord()
        {
            using (var korto = new Listener(0, r => "[" + Record + ",{\"id\":13}]"))
            {
                var outputs = Outputs(korto, Korto<AddFieldTagToRecordActionData>(korto, "KORTO_RECORDTAGS_ADDFIELDTAG", "{'RecordId':'12','ExternalRecordId':'{{Title}}','TagName':'Status','TagValue':'{{Status}} & due'}"));
                Assert.Equal("POST /api/records/tagvalue?RecordId=12&TagName=Status&TagValue=Open+%26+due&ExternalRecordId=A",
                    korto.Requests.Single().Method + " " + korto.Requests.Single().Path);
                Assert.Equal(12, outputs["RecordId"]);
                Assert.Equal("Status=Open", string.Join(",", ((List<TagValueOutput>)outputs["Tags"]).Select(t => t.TagName + "=" + t.StringValue)));
            }
        }

        [Fact]
        public void KortoGetAndDeleteRecordAddressTheRecordAndFailOnARefusal()
        {
            using (var korto = new Listener(0, r => r.Path.Contains("RecordId=404") ? null : r.Method == "GET" ? Record : ""))
            {
                var outputs = Outputs(korto, Korto<GetRecordActionData>(korto, "KORTO_RECORD_GET", "{'RecordId':'12','ExternalRecordId':'{{Title}}'}"));
                Assert.Equal("plan.txt 2 A", outputs["RecordName"] + " " + outputs["RecordVersion"] + " " + outputs["RecordExternalId"]);
                Assert.True(FlowRun.Run(FlowRun.NewSite(), 1, Korto<DeleteRecordActionData>(korto, "KORTO_RECORD_DELETE", "{'RecordId':'12','ExternalRecordId':'{{Title}}'}")).Succeeded);
                Assert.Equal(new[] { "GET /api/records?RecordId=12&ExternalRecordId=A", "DELETE /api/records?RecordId=12&ExternalRecordId=A" },
                    korto.Requests.Select(r => r.Method + " " + r.Path));
                var refused = FlowRun.Run(FlowRun.NewSite(), 1, Korto<DeleteRecordActionData>(korto, "KORTO_RECORD_DELETE", "{'RecordId':'404','ExternalRecordId':''}"));
                Assert.False(refused.Succeeded);
                Assert.Contains("Failed to delete Korto record", refused.ToString());
            }
        }

        [Fact]
        public void KortoUploadRecordSendsTheItemsFileAndOutputsTheRecordWithTheFilesUrl()
        {
            var site = FlowRun.NewSite();
            var docs = new Uri(site).AbsolutePath + "/Shared Documents";
            using (var ctx = new ClientContext(site))
            {
                ctx.Web.GetFolderByServerRelativeUrl(docs).Files.Add(new FileCreationInformation { Url = "plan.txt", Content = Encoding.UTF8.GetBytes("the plan") });
                ctx.ExecuteQuery();
            }
            using (var korto = new Listener(0, r => Record))
            {
                var outputs = Outputs(korto, Korto<UploadRecordActionData>(korto, "KORTO_RECORD_UPLOAD", "{'ListUrl':'" + docs + "','ListUrlType':'CURRENTSITE','ListItemId':'1'," +
                    "'ExternalRecordId':'{{Title}}','Actor':'flow','CreatedBy':'anna@contoso.com'}"), site);
                var request = korto.Requests.Single();
                Assert.StartsWith("POST /api/records?filename=plan.txt&externalRecordId=A&fileUrl=" + Uri.EscapeDataString(site + "/Shared Documents/plan.txt") +
                    "&createdAt=", request.Method + " " + request.Path);
                Assert.EndsWith("&actor=flow&createdBy=anna%40contoso.com", request.Path);
                Assert.Contains("filename=plan.txt", request.Body);
                Assert.Contains("the plan", request.Body);
                Assert.Equal("12 1 " + docs + "/plan.txt", outputs["RecordId"] + " " + outputs["ListItemId"] + " " + outputs["FileServerRelativeUrl"]);
            }
        }

        [Fact]
        public void KortoActionsRefuseAFlowWithoutTenantUrl()
        {
            var run = FlowRun.Run(FlowRun.NewSite(), 1, FlowRun.Data<GetRecordActionData>("{'ActionType':'KORTO_RECORD_GET','type':'Action','Title':'Get','ApiKey':'k','RecordId':'12'}"));
            Assert.False(run.Succeeded);
            Assert.Contains("Invalid Korto Tenant URL.", run.ToString());
        }

        [Fact]
        public void OxAddProjectMemberAddsANewMemberAndUpdatesAKnownOneThroughTheOxApi()
        {
            // the Ox API of tests/App.config (Ox:ApiBaseUrl, port 8095), here only for customer M1 (FileActionsTests serves C1)
            var project = JObject.Parse("{'id':'P1','name':'Tower','services':['Print'],'users':[{'email':'bob@bau.de','name':'Bob','role':'Lead'}]}");
            var posts = new List<string>();
            using (var ox = new HttpListener())
            {
                ox.Prefixes.Add("http://127.0.0.1:8095/api/Customer/M1/");
                ox.Start();
                var serving = Task.Run(() =>
                {
                    while (ox.IsListening)
                    {
                        HttpListenerContext c;
                        try { c = ox.GetContext(); } catch { return; }
                        {
                            var body = new StreamReader(c.Request.InputStream).ReadToEnd();
                            if (c.Request.HttpMethod == "POST") { posts.Add(c.Request.Url.AbsolutePath + " " + body); project.Merge(JObject.Parse(body), new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace }); }
                            c.Response.StatusCode = c.Request.Headers["ApiKey"] == "k" && c.Request.Url.AbsolutePath.EndsWith("/Project/P1") ? 200 : 404;
                            var bytes = Encoding.UTF8.GetBytes(c.Request.HttpMethod == "GET" && c.Response.StatusCode == 200 ? project.ToString() : "{\"title\":\"Refused\"}");
                            c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                            c.Response.Close();
                        }
                    }
                });
                BaseActionData Add(string email, string name) => FlowRun.Data<AddOxProjectMemberActionData>("{'ActionType':'OX_PROJECT_MEMBER_ADD','type':'Action','Title':'Member'," +
                    "'ApiKey':'k','CustomerId':'M1','ProjectId':'P1','UserEmail':'" + email + "','UserName':'" + name + "','UserPhone':'','UserRole':'Crew'}");
                var run = FlowRun.Run(FlowRun.NewSite(), 1, Add("eve@bau.de", "Eve"), Add("BOB@bau.de", ""));
                Assert.True(run.Succeeded, run.ToString());
                Assert.Equal(2, posts.Count);
                Assert.StartsWith("/api/Customer/M1/Project/P1 {\"id\":\"P1\",\"services\":[\"Print\"],\"users\":[", posts[0]);
                Assert.Equal(new[] { "bob@bau.de Bob Crew", "eve@bau.de Eve Crew" }, project["users"].Select(u => u["email"] + " " + u["name"] + " " + u["role"]));
                var nameless = FlowRun.Run(FlowRun.NewSite(), 1, Add("new@bau.de", ""));
                Assert.False(nameless.Succeeded);
                Assert.Contains("UserName is required to add new user", nameless.ToString());
                Assert.Equal(2, posts.Count);
                ox.Stop();
                serving.Wait();
            }
        }

        [Fact]
        public void HttpTriggerOutputsTheIncomingRequestsHeadersBodyAndFiles()
        {
            var request = new HttpTriggerExecutionDataProvider
            {
                RequestHeaders = new Dictionary<string, string> { ["X-Source"] = "crm" },
                RequestBody = "{\"order\":{\"id\":7}}",
                RequestFiles = new[] { new HttpTriggerRequestFile { Path = "req/1/plan.pdf", Name = "plan.pdf", Extension = ".pdf", Size = 4 } }
            };
            var probe = new Hook { Of = "Trigger" };
            var run = FlowRun.Run(FlowRun.NewSite(), 1, new Hook { Before = c => c.HttpTriggerDataProvider = request },
                FlowRun.Data<InitializeHttpTriggerActionData>("{'ActionType':'HTTP_TRIGGER','type':'Action','Title':'Trigger','InternalName':'Trigger'}"), probe);
            Assert.True(run.Succeeded, run.ToString());
            Assert.Equal("crm", ((Dictionary<string, string>)probe.Outputs["RequestHeaders"])["X-Source"]);
            Assert.Equal(7, (int)((JToken)probe.Outputs["RequestBodyJSON"])["order"]["id"]);
            Assert.Equal("req/1/plan.pdf", ((HttpTriggerRequestFile[])probe.Outputs["RequestFiles"]).Single().Path);
            request.RequestBody = "not json";
            run = FlowRun.Run(FlowRun.NewSite(), 1, new Hook { Before = c => c.HttpTriggerDataProvider = request },
                FlowRun.Data<InitializeHttpTriggerActionData>("{'ActionType':'HTTP_TRIGGER','type':'Action','Title':'Trigger','InternalName':'Trigger'}"), probe);
            Assert.Equal("not json", probe.Outputs["RequestBodyJSON"]);
        }
    

        /// <summary>A self-signed certificate for 127.0.0.1 (RSA 1024, valid 100 years), for the https listener.</summary>
        static readonly X509Certificate2 Tls = new X509Certificate2(Convert.FromBase64String(@"
            MIIGAQIBAzCCBccGCSqGSIb3DQEHAaCCBbgEggW0MIIFsDCCAq8GCSqGSIb3DQEHBqCCAqAwggKcAgEAMIIClQYJKoZIhvcNAQcBMBwGCiqGSIb3DQEMAQMwDgQIHt9bn0HBrowCAggAgIICaO7qQs
            0pRyjDifUAsiIi7PBH9Rr9cKyjSz83BmbF4e+oTAGgxorT65KviTXZfmKDmehBlAcKJtudUsIqDg2UQYLGs+oKZiInMaYBp+LEp3j2S8Ze/MozTSec5L1txxl1aX2FDa7zNoOIOSOvTT1tNnzSGpH2
            nQMZDaOdMDtVt1zqbX3iYH15xqWFCHrUYBXSLK8Ju+uYXnlOt+k0nfanPPvVgIjg20P37zhVj3lfeI+Ggol8jW7RdKABK5h90Rkha97IyceEqU3ilcW+pom7v9ATOaZao2IC+zBzlBHiGtlVVJeNPU
            BTrPfms3szEfalS0WkNyo0GzTfALiamGk57qgqz2DAe+XONA6qVqoJf2g16A0dC9GWSwwSd5fFtSpMusr0H1p9NmCycM3I2og095XeWIt4/lUcxCgUf7U2wzvZj4+cElussGtve5div+19Wb4w5e5Z
            YfVYnQVd2NNm8kF46wbYjT33VHrAPAvFHiSNp0+om0uNrY+j9djAEvfeDXmAu7ecyOBUmhbo/LDrj7eO8ZBXQmPKaUobi5kdtQUU95ouvtkSOw1dMcwaSeZOfUc/mqFwqCmyJuq4aj0y5rV93Z6jqp
            1O503112kXjm97nB8fWAvynHZhwHQQSH9RUJ1nLnIdEOLvuk7kYjqkFXG2ZfG0g3Vr5HxhLeVlxHYL6LFlpLF35iBly2X2H7I9ZIzEwEqvH7UgaFqe+xBSbqoLxyXlHMiM02QUxmLaKiv8r/5YmFHZ
            fmUI2RiFNVQ9i0X+EG+kB5xpD54BYDyeNd+qLA9iV1TAXbQyvzzpvInkLWhrQa/yh9swggL5BgkqhkiG9w0BBwGgggLqBIIC5jCCAuIwggLeBgsqhkiG9w0BDAoBAqCCAqYwggKiMBwGCiqGSIb3DQ
            EMAQMwDgQIB1u9AzyXtzcCAggABIICgGjAnKQX44hGlZ6kVPw7QPdpegLXn0S3JveK5b0rYwBsFwloEIAAsyFWEjNQlH7YwhoQMyYKIpuWtIaeEAMO8bjhUcIliCikgEOOeg1RSJKNQetXs2kCpg16
            gDmDb5HQUay0c4GWTLE9nbPnrzen5TmLtAmRvlfDrwKvNt3Mhvk71AXoS49LAVE6KLxfSQsKk/DnIsnLq39C/He/zrdV+NTba9N7w5VhHzvcu1y00NOZJ4nSS+IxN76SHINF5IS4OkLZ2RnxG6BSDk
            pfZDhElSa76qIST5G5zGLHnaijnmlPJVU9j0rAcZ5/u26sEhntqZ3ZXLg5og7BtOKDElrbk4lljsVmuKmqWtGA8CbaS+i+pCvf7bR7fq7ovrfLGHB+v9t1oyuNuyVpZULrsAlXuQOUcIig0I/clt+6
            fN1us77BeXjbnUXRlPq8u2rwaYESv0QpJD2yRteCa5O41zoqiQTI3yhGUVHCrgCQdw+vE52VTmsdGoEyBJiuQUqeE+dx//uhtytuZGCOcJUy4U3ZtFZiXv/8ClTXrUSfmUrCoch9U7HJCCTvLbYiPu
            NPy6dJkmCU9uiEuHLm7GGPsXxWSqDMDuKy+fc0wwt9co9ha4rE634YAuRD+RQmphA8cfGATjBZTS2RgwIzT4Lz7VSt/ilOodqcTbXj+BJmWAXYjf1kTL2uuxmterpUtRDYyWBCf2qi26sGVsMRArsX
            wVXi59PRTDFpzAmqe2Vd54EPBd4XdSWSPKOwpQMkY0prx7BUnzZLw2JiK6pw3whiJQ7PwNNtnrE6D0oJ4FcK2oiXBkr7P7DRSPd1kNl7Z/XMczDLNxXtXi5DzPgZt+9+bMq+g3sxJTAjBgkqhkiG9w
            0BCRUxFgQUSCSjGa0ioyHXQmqkAzVzBOe501UwMTAhMAkGBSsOAwIaBQAEFFzBjqRRxfSuHTbJvl8csU/MpjE7BAhRcsy0p9tFdwICCAA="), "");

        /// <summary>The action as its data makes it, its client trusting only the listener's certificate (the action accepts https only).</summary>
        sealed class TrustingFilesData : HTTPRequestFilesActionData
        {
            public override BaseAction GetExecutor(zenririx.SPApps.Common.ServerActions.ActionsRunner.ExecuteActionsRunnerData runnerData) => new Trusting(this, runnerData);
            sealed class Trusting : HTTPRequestFilesAction
            {
                public Trusting(HTTPRequestFilesActionData data, zenririx.SPApps.Common.ServerActions.ActionsRunner.ExecuteActionsRunnerData runnerData) : base(data, runnerData) { }
                protected override HttpClient CreateHttpClient(HttpRequestMessage requestMessage, bool shouldPassAuthorizationToken) =>
                    new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (m, cert, chain, errors) => cert.GetCertHashString() == Tls.GetCertHashString() });
            }
        }

        [Fact]
        public void HttpRequestFilesPostsTheFormFieldsAndTheSitesFilesAsMultipartAndOutputsTheReply()
        {
            var site = FlowRun.NewSite();
            using (var ctx = new ClientContext(site))
            {
                ctx.Web.GetFolderByServerRelativeUrl(new Uri(site).AbsolutePath + "/Shared Documents").Files.Add(new FileCreationInformation { Url = "plan.txt", Content = Encoding.UTF8.GetBytes("the plan") });
                ctx.ExecuteQuery();
            }
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            var served = Task.Run(() =>
            {
                using (var client = tcp.AcceptTcpClient())
                using (var ssl = new SslStream(client.GetStream()))
                {
                    ssl.AuthenticateAsServer(Tls);
                    var reader = new StreamReader(ssl, Encoding.ASCII);
                    var request = new StringBuilder();
                    for (var line = reader.ReadLine(); line != ""; line = reader.ReadLine()) request.AppendLine(line);
                    var body = new char[int.Parse(System.Text.RegularExpressions.Regex.Match(request.ToString(), @"Content-Length: (\d+)").Groups[1].Value)];
                    for (int read = 0; read < body.Length; ) read += reader.Read(body, read, body.Length - read);
                    var reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: 12\r\nConnection: close\r\n\r\n{\"id\":\"u-1\"}");
                    ssl.Write(reply);
                    return request.Append(body).ToString();
                }
            });
            var probe = new Hook { Of = "Send" };
            var run = FlowRun.Run(site, 1, FlowRun.Data<TrustingFilesData>("{'ActionType':'HTTP_REQUESTS_FILES','type':'Action','Title':'Send','InternalName':'Send'," +
                "'Url':'https://127.0.0.1:" + ((IPEndPoint)tcp.LocalEndpoint).Port + "/upload?task={{Title}}','Data':'{ return { note: \\'Task \\' + {{Title}} }; }'," +
                "'FilesData':'{ return { doc: \\'Shared Documents/plan.txt\\' }; }','Headers':[{'Key':'X-Task','Value':'{{Status}}'}]}"), probe);
            tcp.Stop();
            Assert.True(run.Succeeded, run.ToString());
            var sent = served.Result;
            Assert.StartsWith("POST /upload?task=A HTTP/1.1", sent);
            Assert.Contains("X-Task: Open", sent);
            Assert.Contains("name=note\r\n\r\nTask A\r\n", sent);
            Assert.Contains("Content-Type: text/plain\r\nContent-Disposition: form-data; name=doc; filename=plan.txt", sent);
            Assert.Contains("\r\n\r\nthe plan\r\n", sent);
            Assert.Equal("u-1", ((IDictionary<string, object>)probe.Outputs["ResponseBody"])["id"]);
        }
    }
}
