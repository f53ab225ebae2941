/*
 * Tests of the steps that call outside HTTP services or take an incoming request. ServicesServer
 * starts a local server process on port 8095 over a store folder of JSON files. xUnit's
 * IClassFixture makes one instance for the whole class, so the stores keep what earlier tests
 * wrote unless a test seeds them again. Each test builds step data from JSON with FlowRun.Data,
 * runs it on Tasks item 1, then checks the store files and the outputs a Hook step caught. The
 * multipart test runs its own one-shot TLS listener instead of the server process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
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
using Newtonsoft.Json.Linq;
using Xunit;
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPApps.Common.ServerActions.Actions.Autodesk;
using zenririx.SPApps.Common.ServerActions.Actions.External.Ox.AddOxProjectMember;
using zenririx.SPApps.Common.ServerActions.Actions.External.Ox.AddOxProjectSubcontractor;
using zenririx.SPApps.Common.ServerActions.Actions.External.Ox.DuplicateOxProject;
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
using zenririx.Tests.CSOM;
using ExecutionContext = zenririx.SPApps.Common.ServerActions.ExecutionContext;

namespace zenririx.Tests.Actions
{
    /// <summary>
    /// The outside services' stand-in (stubs/OutsideServices) on 127.0.0.1:8095, where tests/App.config's Ox:ApiBaseUrl and
    /// Autodesk:ApiBaseUrl point, over a fresh store folder; Store reads a service's JSON file (after change edits it).
    /// </summary>
    public sealed class ServicesServer : IDisposable
    {
        /// <summary>
        /// Base url the steps are pointed at; its port must match the --port given to the process
        /// and the port the constructor polls.
        /// </summary>
        public const string Url = "http://127.0.0.1:8095";
        /// <summary>
        /// The store lies under the test output folder; each service keeps one JSON file there,
        /// plus folders for the files it receives.
        /// </summary>
        public readonly string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "outside-services-store");
        private readonly Process server;

        public ServicesServer()
        {
            // Deleting the folder first makes each fixture start with empty stores.
            if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
            // Goes four levels up from the test binaries, then into the built server.
            var exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/OutsideServices/bin/Debug/net48/OutsideServices.exe"));
            // Output is redirected so the server does not write into the test console.
            server = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" --port 8095 --store \"{Folder}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // Every output line is read and dropped, which keeps the redirected pipe drained so a
            // full pipe cannot block the server.
            server.OutputDataReceived += (s, e) => { };
            server.BeginOutputReadLine();
            // Polls up to 100 times, 100 ms apart (about ten seconds), until the port accepts a
            // connection, and returns on the first success. If the port never opens, the
            // constructor still returns and the first test that uses the server fails.
            for (int i = 0; i < 100; i++)
            {
                try { using (var c = new TcpClient()) { c.Connect("127.0.0.1", 8095); return; } }
                catch (SocketException) { Thread.Sleep(100); }
            }
        }

        /// <summary>
        /// Reads service.json from the store, or an empty object when the file is missing. With
        /// change, the object is edited and written back before it is returned, which is how tests
        /// seed data. Without change, edits to the returned object are not saved.
        /// </summary>
        public JObject Store(string service, Action<JObject> change = null)
        {
            var file = Path.Combine(Folder, service + ".json");
            var json = System.IO.File.Exists(file) ? JObject.Parse(System.IO.File.ReadAllText(file)) : new JObject();
            if (change != null)
            {
                change(json);
                System.IO.File.WriteAllText(file, json.ToString());
            }
            return json;
        }

        public void Dispose()
        {
            // Stops the server when the class's tests are done; a process that has already ended
            // is left alone.
            if (!server.HasExited) server.Kill();
        }
    }

    /// <summary>
    /// Part 002's actions that call outside services (Korto, Ox, Autodesk, Power Automate: the stand-in of ServicesServer; an
    /// https endpoint for files) or take an incoming HTTP request, run by FlowRun on item 1 ('A', Open) of TestSite.Tasks.
    /// </summary>
    public class ServiceActionsTests : IClassFixture<ServicesServer>
    {
        private readonly ServicesServer services;

        public ServiceActionsTests(ServicesServer services) => this.services = services;

        /// <summary>A step that runs code with the run's context and takes the outputs the step Of published.</summary>
        sealed class Hook : BaseActionData
        {
            /// <summary>
            /// InternalName of the step whose published outputs are read; null skips the read.
            /// </summary>
            public string Of;
            /// <summary>
            /// Runs with the run's ExecutionContext, so a test can set context, such as the HTTP
            /// trigger data, for the steps that follow.
            /// </summary>
            public Action<ExecutionContext> Before;
            /// <summary>
            /// Filled during the run; the test keeps the same Hook instance it passed to
            /// FlowRun.Run and reads this afterwards.
            /// </summary>
            public Dictionary<string, object> Outputs;
            /// <summary>
            /// The step presents itself as SET_VARIABLE with the title Hook.
            /// </summary>
            public Hook() { Title = "Hook"; type = "Action"; Type = "SET_VARIABLE"; }
            /// <summary>
            /// The runner asks the data for its executor, so this returns the nested Run bound to
            /// this hook.
            /// </summary>
            public override BaseAction GetExecutor(zenririx.SPApps.Common.ServerActions.ActionsRunner.ExecuteActionsRunnerData runnerData) => new Run(this, runnerData);

            sealed class Run : BaseAction
            {
                readonly Hook hook;
                public Run(Hook hook, zenririx.SPApps.Common.ServerActions.ActionsRunner.ExecuteActionsRunnerData runnerData) : base(hook, runnerData) { this.hook = hook; }
                protected override Task ExecuteActionAsync(ListItem item, List<zenririx.SPApps.Common.ServerExpressions.ExpressionEvaluationResult> results)
                {
                    // Before runs first and the outputs are taken after it; a hook placed after
                    // the steps it watches sees their final outputs.
                    hook.Before?.Invoke(ExecutionContext);
                    // Outputs are stored under the step's InternalName and come back as a
                    // dictionary from output name to value.
                    if (hook.Of != null) hook.Outputs = (Dictionary<string, object>)ContextData.ActionsOutput.getValue(hook.Of, null);
                    return Task.CompletedTask;
                }
            }
        }

        /// <summary>A Korto step of the tenant "contoso" of the stand-in, with an API key from the item.</summary>
        static T Korto<T>(string type, string name, string json) where T : BaseActionData => FlowRun.Data<T>("{'ActionType':'" + type + "','type':'Action'," +
            "'Title':'" + name + "','InternalName':'" + name + "','KortoTenantUrl':'" + ServicesServer.Url + "/korto/contoso','ApiKey':'key-{{Status}}'," + json.Substring(1));

        [Fact]
        public void KortoStepsKeepTheItemsFileAsARecordWithATagValueAndDeleteIt()
        {
            var site = FlowRun.NewSite();
            var docs = new Uri(site).AbsolutePath + "/Shared Documents";
            using (var ctx = new ClientContext(site))
            {
                // The asserts expect this file to be item 1 of the library, the item the upload
                // step names.
                ctx.Web.GetFolderByServerRelativeUrl(docs).Files.Add(new FileCreationInformation { Url = "plan.txt", Content = Encoding.UTF8.GetBytes("the plan") });
                ctx.ExecuteQuery();
            }
            // One hook per Korto step, all placed after the four steps, so each reads its step's
            // outputs once all of them have run.
            Hook probe = new Hook { Of = "Get" }, uploaded = new Hook { Of = "Up" }, tagged = new Hook { Of = "Tag" }, set = new Hook { Of = "Set" };
            // The tag and get steps take the record id from the upload's output through
            // {{[[@Actions.Up.RecordId]]}}, so the upload must come first. The name given to Korto
            // serves as both Title and InternalName, which is what each hook's Of refers to.
            var run = FlowRun.Run(site, 1,
                Korto<UploadRecordActionData>("KORTO_RECORD_UPLOAD", "Up", "{'ListUrl':'" + docs + "','ListUrlType':'CURRENTSITE','ListItemId':'1'," +
                    "'ExternalRecordId':'{{Title}}','Actor':'flow','CreatedBy':'anna@contoso.com'}"),
                Korto<CreateFieldTagDefinitionActionData>("KORTO_TAG_CREATEFIELDTAG", "Tag", "{'TagName':'Phase','TagValueType':'Text'}"),
                Korto<AddFieldTagToRecordActionData>("KORTO_RECORDTAGS_ADDFIELDTAG", "Set", "{'RecordId':'{{[[@Actions.Up.RecordId]]}}','ExternalRecordId':'{{Title}}'," +
                    "'TagName':'Phase','TagValue':'{{Status}} & due'}"),
                Korto<GetRecordActionData>("KORTO_RECORD_GET", "Get", "{'RecordId':'{{[[@Actions.Up.RecordId]]}}','ExternalRecordId':'{{Title}}'}"), probe, uploaded, tagged, set);
            Assert.True(run.Succeeded, run.ToString());
            // The get step returns the stored record: the file name, version 1, the item's title A
            // as external id, and the actor flow.
            Assert.Equal("plan.txt 1 A flow", probe.Outputs["RecordName"] + " " + probe.Outputs["RecordVersion"] + " " + probe.Outputs["RecordExternalId"] + " " + probe.Outputs["RecordActor"]);
            // The tag value {{Status}} & due resolves on the item to Open & due.
            Assert.Equal("Phase=Open & due", string.Join(",", ((List<TagValueOutput>)probe.Outputs["Tags"]).Select(t => t.TagName + "=" + t.StringValue)));
            // The korto store is keyed by tenant, here contoso, taken from the tenant url.
            var record = services.Store("korto")["contoso"]["Records"].Single();
            // The record keeps the file's absolute url: the site url plus the library path.
            Assert.Equal(site + "/Shared Documents/plan.txt", (string)record["fileUrl"]);
            Assert.Equal("anna@contoso.com", (string)record["createdBy"]);
            // The upload outputs the new record id, the item id and the file's server-relative
            // url.
            Assert.Equal(record["id"] + " 1 " + docs + "/plan.txt", uploaded.Outputs["RecordId"] + " " + uploaded.Outputs["ListItemId"] + " " + uploaded.Outputs["FileServerRelativeUrl"]);
            var tag = services.Store("korto")["contoso"]["Tags"].Single();
            Assert.Equal(tag["id"] + " Phase 1", tagged.Outputs["TagId"] + " " + tagged.Outputs["TagName"] + " " + tagged.Outputs["TagValueType"]);
            Assert.Equal(record["id"].ToString(), set.Outputs["RecordId"].ToString());
            // The server saves the file content as the record id followed by -plan.txt in the
            // tenant's folder.
            Assert.Equal("the plan", System.IO.File.ReadAllText(Path.Combine(services.Folder, "korto", "contoso", record["id"] + "-plan.txt")));

            // A local function, so each run gets a new step for the same record id.
            BaseActionData Delete() => Korto<DeleteRecordActionData>("KORTO_RECORD_DELETE", "Del", "{'RecordId':'" + record["id"] + "','ExternalRecordId':'A'}");
            Assert.True(FlowRun.Run(site, 1, Delete()).Succeeded);
            Assert.Empty(services.Store("korto")["contoso"]["Records"]);
            // Deleting the same record a second time fails, and the failure text shows in the step
            // logs.
            var again = FlowRun.Run(site, 1, Delete());
            Assert.False(again.Succeeded);
            Assert.Contains("Failed to delete Korto record", again.ToString());
        }

        [Fact]
        public void KortoActionsRefuseAFlowWithoutTenantUrl()
        {
            // The data has no KortoTenantUrl, so the step fails with its validation message.
            var run = FlowRun.Run(FlowRun.NewSite(), 1, FlowRun.Data<GetRecordActionData>("{'ActionType':'KORTO_RECORD_GET','type':'Action','Title':'Get','ApiKey':'k','RecordId':'12'}"));
            Assert.False(run.Succeeded);
            Assert.Contains("Invalid Korto Tenant URL.", run.ToString());
        }

        [Fact]
        public void OxAddProjectMemberAddsANewMemberAndUpdatesAKnownOne()
        {
            // Seeds customer M1 with project P1 holding one user whose role is Lead.
            services.Store("ox", ox => ox["M1"] = JObject.Parse("{'P1':{'id':'P1','name':'Tower','services':['Print'],'users':[{'email':'bob@bau.de','name':'Bob','role':'Lead'}]}}"));
            BaseActionData Add(string email, string name) => FlowRun.Data<AddOxProjectMemberActionData>("{'ActionType':'OX_PROJECT_MEMBER_ADD','type':'Action','Title':'Member'," +
                "'ApiKey':'k','CustomerId':'M1','ProjectId':'P1','UserEmail':'" + email + "','UserName':'" + name + "','UserPhone':'','UserRole':'Crew'}");
            // The first step adds a new address with the name {{Title}} resolved to A. The second
            // step gives the seeded address in upper case with no name.
            var run = FlowRun.Run(FlowRun.NewSite(), 1, Add("eve@bau.de", "Eve {{Title}}"), Add("BOB@bau.de", ""));
            Assert.True(run.Succeeded, run.ToString());
            // The upper-case address matched the seeded user: its name stays, its role becomes
            // Crew, and it keeps first place while the new user is appended.
            Assert.Equal(new[] { "bob@bau.de Bob Crew", "eve@bau.de Eve A Crew" }, services.Store("ox")["M1"]["P1"]["users"].Select(u => u["email"] + " " + u["name"] + " " + u["role"]));
            // Each refused step runs on its own new site: one adds a new address without a name,
            // the other has an empty address.
            foreach (var (step, error) in new[] { (Add("new@bau.de", ""), "UserName is required to add new user"), (Add("", "Eve"), "Please configure UserEmail") })
            {
                var refused = FlowRun.Run(FlowRun.NewSite(), 1, step);
                Assert.False(refused.Succeeded);
                Assert.Contains(error, refused.ToString());
            }
            // The refused steps added nobody.
            Assert.Equal(2, services.Store("ox")["M1"]["P1"]["users"].Count());
        }

        [Fact]
        public void OxDuplicateProjectAndAddSubcontractorGoThroughTheOxApi()
        {
            // Seeds customer C1 with project P1 and one subcontractor.
            services.Store("ox", ox => ox["C1"] = JObject.Parse("{'P1':{'id':'P1','name':'Tower','services':['Print'],'subcontractors':[{'name':'Bau AG','email':'old@bau.de'}]}}"));
            // The duplicate step gets lower-case ids p1 and p2 and the services print;files. The
            // asserts then read P2 with services Print and Files, and the name {{Title}} tower
            // resolved to A tower.
            var run = FlowRun.Run(FlowRun.NewSite(), 1,
                FlowRun.Data<DuplicateOxProjectActionData>("{'ActionType':'OX_PROJECT_DUPLICATE','type':'Action','Title':'Dup','ApiKey':'k','CustomerId':'C1'," +
                    "'SourceProjectId':'p1','TargetProjectId':'p2','Services':'print;files','TargetProjectName':'{{Title}} tower'}"),
                FlowRun.Data<AddOxProjectSubcontractorActionData>("{'ActionType':'OX_PROJECT_SUBCONTRACTOR_ADD','type':'Action','Title':'Sub','ApiKey':'k','CustomerId':'C1'," +
                    "'ProjectId':'P2','Name':'bau ag','Email':'new@bau.de','Phone':'','Crew':'','Address':'','Area':'','Salutation':'','Contract':'','ContactPerson':''}"));
            Assert.True(run.Succeeded, run.ToString());
            var projects = services.Store("ox")["C1"];
            Assert.Equal("A tower", (string)projects["P2"]["name"]);
            Assert.Equal(new[] { "Print", "Files" }, projects["P2"]["services"].Values<string>());
            // P2 ends with a single subcontractor carrying the new email, while P1's subcontractor
            // keeps the old one.
            Assert.Equal("new@bau.de", (string)projects["P2"]["subcontractors"].Single()["email"]);
            Assert.Equal("old@bau.de", (string)projects["P1"]["subcontractors"].Single()["email"]);
        }

        [Fact]
        public void OxAddSubcontractorSetsTheCrewOfAKnownSubcontractor()
        {
            // The seeded subcontractor's name differs from the step's bau ag only in case.
            services.Store("ox", ox => ox["C1"] = JObject.Parse("{'P1':{'id':'P1','name':'Tower','services':['Print'],'subcontractors':[{'name':'Bau AG','crew':'North'}]}}"));
            var run = FlowRun.Run(FlowRun.NewSite(), 1, FlowRun.Data<AddOxProjectSubcontractorActionData>("{'ActionType':'OX_PROJECT_SUBCONTRACTOR_ADD','type':'Action','Title':'Sub'," +
                "'ApiKey':'k','CustomerId':'C1','ProjectId':'P1','Name':'bau ag','Email':'','Phone':'','Crew':'South','Address':'','Area':'','Salutation':'','Contract':'','ContactPerson':''}"));
            Assert.True(run.Succeeded, run.ToString());
            // There is still one subcontractor, so the name matched and only its crew changed to
            // South.
            Assert.Equal("South", (string)services.Store("ox")["C1"]["P1"]["subcontractors"].Single()["crew"]);
        }

        [Fact]
        public void UploadFileToAutodeskKeepsTheFileInTheBucketAndTranslatesIt()
        {
            // Thirteen ASCII bytes, the object size checked in the store.
            var pdf = Convert.ToBase64String(Encoding.ASCII.GetBytes("%PDF-1.4 plan"));
            // The site's Documents library is swapped for a Drawings library whose item 1 is
            // plan.pdf, with that content and a File_x0020_Type of pdf.
            var site = TestSite.Create(TestSite.Tasks.Replace("{ 'Title': 'Documents', 'BaseTemplate': 101, 'Url': 'Shared Documents' }",
                "{ 'Title': 'Drawings', 'BaseTemplate': 101, 'Url': 'Drawings', 'Fields': [ { 'InternalName': 'File_x0020_Type', 'Type': 'Text' } ], 'Items': [ " +
                "{ 'Id': 1, 'Values': { 'FileLeafRef': 'plan.pdf', 'File_x0020_Type': 'pdf' }, 'Content': '" + pdf + "' } ] }"));
            var probe = new Hook { Of = "Upload" };
            var run = FlowRun.Run(site, 1, FlowRun.Data<UploadFileToAutodeskActionData>("{'ActionType':'UPLOAD_FILE_TO_AUTODESK','type':'Action','Title':'Upload'," +
                "'InternalName':'Upload','ListUrl':'" + new Uri(site).AbsolutePath + "/Drawings','ListUrlType':'CURRENTSITE','ListItemId':'1','ClientId':'id'," +
                "'ClientSecret':'secret','Bucket':'Plans-7','RetentionPolicy':'transient'}"), probe);
            Assert.True(run.Succeeded, run.ToString());
            // The manifest URN is the object id in Base64 with its padding cut off. The object id
            // uses the bucket name in lower case.
            var urn = Convert.ToBase64String(Encoding.UTF8.GetBytes("urn:adsk.objects:os.object:plans-7/plan.pdf")).TrimEnd('=');
            Assert.Equal("urn:adsk.objects:os.object:plans-7/plan.pdf " + urn, probe.Outputs["AutodeskFileID"] + " " + probe.Outputs["AutodeskFileManifestURN"]);
            var store = services.Store("autodesk");
            // The bucket keeps the retention policy, and the object keeps its byte size.
            Assert.Equal("transient 13", store["Buckets"]["plans-7"]["policyKey"] + " " + store["Buckets"]["plans-7"]["Objects"]["plan.pdf"]["size"]);
            Assert.Equal("%PDF-1.4 plan", System.IO.File.ReadAllText(Path.Combine(services.Folder, "autodesk", "plans-7", "plan.pdf")));
            // The translation job is stored under the URN with one svf2 derivative.
            Assert.Equal("success svf2", store["Jobs"][urn]["status"] + " " + store["Jobs"][urn]["derivatives"].Single()["outputType"]);
        }

        [Fact]
        public void HttpRequestSendsNothingToAnAddressThatIsNotHttps()
        {
            // The target url is plain http, which the step refuses before sending.
            var run = FlowRun.Run(FlowRun.NewSite(), 1, FlowRun.Data<BaseActionData>("{'ActionType':'HTTP_REQUESTS','type':'Action','Title':'Call'," +
                "'Url':'" + ServicesServer.Url + "/powerautomate/api?task={{Title}}','RequestType':'POST','Data':'{{Status}}','Headers':[{'Key':'X-Task','Value':'{{Title}}'}]}"));
            Assert.False(run.Succeeded);
            Assert.Contains("Http Uri scheme is not allowed", run.ToString());
            // The store may have no Runs yet, hence the empty array; no run may be recorded for
            // this path.
            Assert.DoesNotContain(services.Store("powerautomate")["Runs"] ?? new JArray(), r => ((string)r["flow"]).StartsWith("/powerautomate/api"));
        }

        [Fact]
        public void StartPowerAutomateFlowStartsARunWithTheBodyAndOutputsItsId()
        {
            var probe = new Hook { Of = "Flow" };
            // The flow URL is http on the local server, and this step still sends to it; the body
            // Task {{Title}} resolves to Task A.
            var run = FlowRun.Run(FlowRun.NewSite(), 1, FlowRun.Data<BaseActionData>("{'ActionType':'START_POWER_AUTOMATE_FLOW','type':'Action'," +
                "'Title':'Flow','InternalName':'Flow','URL':'" + ServicesServer.Url + "/powerautomate/workflows/7/triggers/manual/paths/invoke?api-version=1','JSONBody':'Task {{Title}}'}"), probe);
            Assert.True(run.Succeeded, run.ToString());
            var started = services.Store("powerautomate")["Runs"].Single();
            Assert.Equal("/powerautomate/workflows/7/triggers/manual/paths/invoke?api-version=1 Task A", started["flow"] + " " + started["body"]);
            // The run id the server created comes back in the ResponseBody output.
            Assert.Equal((string)started["runId"], ((IDictionary<string, object>)probe.Outputs["ResponseBody"])["runId"]);
        }

        [Fact]
        public void HttpTriggerOutputsTheIncomingRequestsHeadersBodyAndFiles()
        {
            // Incoming request data: one header, a JSON body and one file description.
            var request = new HttpTriggerExecutionDataProvider
            {
                RequestHeaders = new Dictionary<string, string> { ["X-Source"] = "crm" },
                RequestBody = "{\"order\":{\"id\":7}}",
                RequestFiles = new[] { new HttpTriggerRequestFile { Path = "req/1/plan.pdf", Name = "plan.pdf", Extension = ".pdf", Size = 4 } }
            };
            var probe = new Hook { Of = "Trigger" };
            // The first Hook puts the request on the context before the trigger step reads it, so
            // it must come first. The probe comes last so it can read the trigger's outputs.
            var run = FlowRun.Run(FlowRun.NewSite(), 1, new Hook { Before = c => c.HttpTriggerDataProvider = request },
                FlowRun.Data<InitializeHttpTriggerActionData>("{'ActionType':'HTTP_TRIGGER','type':'Action','Title':'Trigger','InternalName':'Trigger'}"), probe);
            Assert.True(run.Succeeded, run.ToString());
            Assert.Equal("crm", ((Dictionary<string, string>)probe.Outputs["RequestHeaders"])["X-Source"]);
            // A JSON body comes out parsed as a JToken.
            Assert.Equal(7, (int)((JToken)probe.Outputs["RequestBodyJSON"])["order"]["id"]);
            Assert.Equal("req/1/plan.pdf", ((HttpTriggerRequestFile[])probe.Outputs["RequestFiles"]).Single().Path);
            // The same request object is changed and the run repeated; the second run overwrites
            // the probe's Outputs.
            request.RequestBody = "not json";
            run = FlowRun.Run(FlowRun.NewSite(), 1, new Hook { Before = c => c.HttpTriggerDataProvider = request },
                FlowRun.Data<InitializeHttpTriggerActionData>("{'ActionType':'HTTP_TRIGGER','type':'Action','Title':'Trigger','InternalName':'Trigger'}"), probe);
            // A body that does not parse as JSON comes out as the raw string.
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
            /// <summary>
            /// The runner gets its executor from the data, so this override swaps in the executor
            /// with the custom client.
            /// </summary>
            public override BaseAction GetExecutor(zenririx.SPApps.Common.ServerActions.ActionsRunner.ExecuteActionsRunnerData runnerData) => new Trusting(this, runnerData);
            sealed class Trusting : HTTPRequestFilesAction
            {
                public Trusting(HTTPRequestFilesActionData data, zenririx.SPApps.Common.ServerActions.ActionsRunner.ExecuteActionsRunnerData runnerData) : base(data, runnerData) { }
                /// <summary>
                /// The client accepts a server certificate only when its hash equals that of Tls,
                /// the listener's certificate, so the https call reaches the local listener.
                /// </summary>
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
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint to
            // build the url.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            // A one-shot https server: it accepts one connection, completes TLS with Tls, reads
            // the request and returns its text for the asserts.
            var served = Task.Run(() =>
            {
                using (var client = tcp.AcceptTcpClient())
                using (var ssl = new SslStream(client.GetStream()))
                {
                    ssl.AuthenticateAsServer(Tls);
                    var reader = new StreamReader(ssl, Encoding.ASCII);
                    var request = new StringBuilder();
                    // Header lines are read until the blank line that ends them.
                    for (var line = reader.ReadLine(); line != ""; line = reader.ReadLine()) request.AppendLine(line);
                    // The body length comes from Content-Length; reading the body as ASCII chars
                    // matches the byte count for ASCII content.
                    var body = new char[int.Parse(System.Text.RegularExpressions.Regex.Match(request.ToString(), @"Content-Length: (\d+)").Groups[1].Value)];
                    // Read may return fewer chars than asked for, so it loops until the body is
                    // complete.
                    for (int read = 0; read < body.Length; ) read += reader.Read(body, read, body.Length - read);
                    // Content-Length 12 is the byte length of the JSON reply.
                    var reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: 12\r\nConnection: close\r\n\r\n{\"id\":\"u-1\"}");
                    ssl.Write(reply);
                    return request.Append(body).ToString();
                }
            });
            var probe = new Hook { Of = "Send" };
            // Data and FilesData are script bodies that return objects. The C# \\' becomes \' in
            // the text and then \" after FlowRun.Data's quote swap, an escaped quote inside the
            // JSON string. FilesData maps the form field doc to the site file uploaded above.
            var run = FlowRun.Run(site, 1, FlowRun.Data<TrustingFilesData>("{'ActionType':'HTTP_REQUESTS_FILES','type':'Action','Title':'Send','InternalName':'Send'," +
                "'Url':'https://127.0.0.1:" + ((IPEndPoint)tcp.LocalEndpoint).Port + "/upload?task={{Title}}','Data':'{ return { note: \\'Task \\' + {{Title}} }; }'," +
                "'FilesData':'{ return { doc: \\'Shared Documents/plan.txt\\' }; }','Headers':[{'Key':'X-Task','Value':'{{Status}}'}]}"), probe);
            // The listener has already taken its one connection, so it is stopped once the run has
            // ended.
            tcp.Stop();
            Assert.True(run.Succeeded, run.ToString());
            // Result waits for the server task to hand back the request text.
            var sent = served.Result;
            Assert.StartsWith("POST /upload?task=A HTTP/1.1", sent);
            Assert.Contains("X-Task: Open", sent);
            // The note field carries Task A, built by the script from the item's title.
            Assert.Contains("name=note\r\n\r\nTask A\r\n", sent);
            // The file part is named doc, with filename plan.txt and type text/plain.
            Assert.Contains("Content-Type: text/plain\r\nContent-Disposition: form-data; name=doc; filename=plan.txt", sent);
            Assert.Contains("\r\n\r\nthe plan\r\n", sent);
            Assert.Equal("u-1", ((IDictionary<string, object>)probe.Outputs["ResponseBody"])["id"]);
        }
    }
}
