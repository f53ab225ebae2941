/*
 * Runs the file, folder, archive, group, sharing and copy-job actions against sites served over
 * HTTP on port 8097. FilesServer launches that server under mono on SiteStore.Folder, and xUnit
 * creates it once for FileActionsTests through IClassFixture and disposes it afterwards. Site
 * writes a new site's JSON into the same store folder and uploads test files, so the server serves
 * it immediately. Each test then runs actions with FlowRun and checks the outcome through CSOM,
 * Text or direct calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.StandIn;
using Xunit;
using zenririx.Common.ServiceData.Diagnostics;
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPApps.Common.ServerActions.Actions.AddSecureDomains;
using zenririx.SPApps.Common.ServerActions.Actions.AddUsersToSite;
using zenririx.SPApps.Common.ServerActions.Actions.CopyDocument;
using zenririx.SPApps.Common.ServerActions.Actions.CopyFolder;
using zenririx.SPApps.Common.ServerActions.Actions.CreateFolder;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateArchive;
using zenririx.SPApps.Common.ServerActions.Actions.MoveDocument;
using zenririx.SPApps.Common.ServerActions.Actions.RemoveSPGroupMembers;
using zenririx.SPApps.Common.ServerActions.Actions.SetFolderColor;
using zenririx.SPApps.Common.ServerActions.Actions.StopSharingItem;
using zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon.CopyJob;
using zenririx.SPApps.Common.ServerActions.Common;
using zenririx.Tests.CSOM;

namespace zenririx.Tests.Actions
{
    /// <summary>
    /// The SharePoint stand-in's HTTP server on 127.0.0.1:8097 over the tests' store, for the actions
    /// that call SharePoint's REST API (the sites of these tests live on that port).
    /// </summary>
    public sealed class FilesServer : IDisposable
    {
        private readonly Process server;

        public FilesServer()
        {
            // The server executable is found by walking four folders up from the test binaries'
            // folder.
            var exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/SharePoint/Server/bin/Debug/net48/SharePointServer.exe"));
            server = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" --port 8097 --store \"{SiteStore.Folder}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // The empty handler and BeginOutputReadLine keep draining the redirected output, so
            // the server is not blocked writing to a full pipe.
            server.OutputDataReceived += (s, e) => { };
            server.BeginOutputReadLine();
            // Polls up to 100 times at 100 ms, about ten seconds. If the port never opens, the
            // constructor still returns, and the tests then fail at their first request.
            for (int i = 0; i < 100; i++)
            {
                try { using (var c = new TcpClient()) { c.Connect("127.0.0.1", 8097); return; } }
                catch (SocketException) { Thread.Sleep(100); }
            }
        }

        public void Dispose()
        {
            // Kill is only called on a running process; on one that has exited it would throw.
            if (!server.HasExited) server.Kill();
        }
    }

    /// <summary>Part 002's file, folder, archive, group and sharing actions.</summary>
    public class FileActionsTests : IClassFixture<FilesServer>
    {
        /// <summary>
        /// Runs once before the class is first used and deletes every sites_f*.json left in the
        /// store, the names Site gives its files.
        /// </summary>
        static FileActionsTests()
        {
            // sites of earlier runs
            foreach (var old in Directory.GetFiles(SiteStore.Folder, "sites_f*.json")) System.IO.File.Delete(old);
        }

        /// <summary>
        /// Spliced in after a user's email text: it closes that user entry and appends a group with
        /// Id 8, titled Crew, whose Members list holds principal 7.
        /// </summary>
        const string Crew = "'Email': 'anna@contoso.com' }, { 'Id': 8, 'IsGroup': true, 'Title': 'Crew', 'LoginName': 'Crew', 'Members': [ 7 ] }";

        /// <summary>A test site (TestSite.Tasks, changed by edit) on port 8097, with files in Shared Documents.</summary>
        static string Site(Func<string, string> edit = null, params string[] files)
        {
            // The Guid in "N" format gives each test its own site path, so tests never share files
            // or items.
            var url = "http://127.0.0.1:8097/sites/f" + Guid.NewGuid().ToString("N");
            var json = (edit ?? (j => j))(TestSite.Tasks);
            // LastIndexOf('/') + 2 skips the slash and the "f", so "/sites/fabc…" becomes the file
            // "sites_fabc….json". Substring(1) drops the JSON's opening brace so the Url property
            // can be put in front.
            System.IO.File.WriteAllText(Path.Combine(SiteStore.Folder, "sites_f" + url.Substring(url.LastIndexOf('/') + 2) + ".json"),
                "{ 'Url': '" + url + "'," + json.TrimStart().Substring(1));
            using (var ctx = new ClientContext(url))
            {
                foreach (var file in files)
                {
                    var folder = ctx.Web.GetFolderByServerRelativeUrl(Docs(url));
                    // A path with a slash creates its first segment as a folder under the library
                    // and adds the file there. For example, "Plans/x.txt" gives folder Plans and
                    // file x.txt. Only one level is handled.
                    if (file.Contains("/")) folder = folder.Folders.Add(file.Substring(0, file.IndexOf('/')));
                    // Every file holds "text of " plus its path, which the tests compare against
                    // after copying or moving.
                    folder.Files.Add(new FileCreationInformation { Url = file.Substring(file.IndexOf('/') + 1), Content = Encoding.UTF8.GetBytes("text of " + file), Overwrite = true });
                }
                // All folder and file additions are queued and sent in this single ExecuteQuery.
                ctx.ExecuteQuery();
            }
            return url;
        }

        static string Docs(string site) => new Uri(site).AbsolutePath + "/Shared Documents";

        /// <summary>
        /// Returns null when the server rejects the request, as it does for the moved-away file, so
        /// tests can assert that a file is gone.
        /// </summary>
        static string Text(string site, string url)
        {
            using (var ctx = new ClientContext(site))
            {
                var text = ctx.Web.GetFileByServerRelativeUrl(url).OpenBinaryStream();
                try { ctx.ExecuteQuery(); return new StreamReader(text.Value).ReadToEnd(); }
                catch (ServerException) { return null; }
            }
        }

        [Fact]
        public void CreateFolderEnsuresTheFolderPathFromTheItem()
        {
            var site = Site();
            // The target folder path is filled from the item, so a Status of Open yields
            // Reports/Open.
            var run = FlowRun.Run(site, 1, FlowRun.Data<CreateFolderActionData>("{'ActionType':'CREATE_FOLDER','type':'Action','Title':'Folder','ListUrl':'" +
                Docs(site) + "','ListUrlType':'CURRENTSITE','TargetFolder':'Reports/{{Status}}','ContentTypeId':'0x0120'}"));
            Assert.True(run.Succeeded, run.ToString());
            using (var ctx = new ClientContext(site))
            {
                var folder = ctx.Web.GetFolderByServerRelativeUrl(Docs(site) + "/Reports/Open");
                ctx.Load(folder, f => f.Exists);
                ctx.ExecuteQuery();
                Assert.True(folder.Exists);
            }
        }

        [Fact]
        public void CopyAndMoveDocumentPutTheFileIntoTheTargetFolder()
        {
            var site = Site(null, "a.txt", "b.txt");
            // Source and target are the same library; the caller appends the item id and closes
            // the JSON.
            string Transfer(string type) => "{'ActionType':'" + type + "','type':'Action','Title':'" + type + "','ListUrl':'" + Docs(site) +
                "','ListUrlType':'CURRENTSITE','TargetListUrl':'" + Docs(site) + "','TargetListUrlType':'CURRENTSITE','TargetFolder':'Archive','NameConflictBehavior':0,'ListItemId':'";
            // Both steps run in one flow, in order. The assertions show item 1 is a.txt and item 2
            // is b.txt, the order in which Site uploaded them.
            var run = FlowRun.Run(site, 1, FlowRun.Data<CopyDocumentActionData>(Transfer("COPY_DOCUMENT") + "1'}"),
                FlowRun.Data<MoveDocumentActionData>(Transfer("MOVE_DOCUMENT") + "2'}"));
            Assert.True(run.Succeeded, run.ToString());
            Assert.Equal("text of a.txt", Text(site, Docs(site) + "/Archive/a.txt"));
            // A copy leaves the source in place, whereas the move below removes b.txt, so Text
            // returns null for it.
            Assert.Equal("text of a.txt", Text(site, Docs(site) + "/a.txt"));
            Assert.Equal("text of b.txt", Text(site, Docs(site) + "/Archive/b.txt"));
            Assert.Null(Text(site, Docs(site) + "/b.txt"));
        }

        [Fact]
        public void CopyFolderCopiesTheFolderWithItsFiles()
        {
            var site = Site(null, "Plans/x.txt");
            // The folder is copied under Old with its own name, so x.txt lands in Old/Plans, and
            // the original folder keeps its file.
            var run = FlowRun.Run(site, 1, FlowRun.Data<CopyFolderActionData>("{'ActionType':'COPY_FOLDER','type':'Action','Title':'Copy','ListUrl':'" + Docs(site) +
                "','ListUrlType':'CURRENTSITE','TargetListUrl':'" + Docs(site) + "','TargetListUrlType':'CURRENTSITE','TargetFolder':'Old','NameConflictBehavior':0,'ListFolderPath':'Plans'}"));
            Assert.True(run.Succeeded, run.ToString());
            Assert.Equal("text of Plans/x.txt", Text(site, Docs(site) + "/Old/Plans/x.txt"));
            Assert.Equal("text of Plans/x.txt", Text(site, Docs(site) + "/Plans/x.txt"));
        }
        [Fact]
        public void GenerateArchiveZipsTheSelectedFilesAndFolders()
        {
            var site = Site(null, "a.txt", "Plans/x.txt");
            // The archive is named from the item's Title, giving A.zip in Zips. Items 1 and 2 are
            // the file a.txt and the folder Plans.
            var run = FlowRun.Run(site, 1, FlowRun.Data<GenerateArchiveActionData>("{'ActionType':'GENERATE_ARCHIVE','type':'Action','Title':'Zip','ArchiveFileName':'{{Title}}'," +
                "'TargetListUrl':'" + Docs(site) + "','TargetListUrlType':'CURRENTSITE','TargetFolder':'Zips','NameConflictBehavior':2," +
                "'Sources':[{'ListUrl':'" + Docs(site) + "','ListUrlType':'CURRENTSITE','ListItemIds':'1;2'}]}"));
            Assert.True(run.Succeeded, run.ToString());
            using (var ctx = new ClientContext(site))
            {
                var zip = ctx.Web.GetFileByServerRelativeUrl(Docs(site) + "/Zips/A.zip").OpenBinaryStream();
                ctx.ExecuteQuery();
                // ZipArchive through reflection: the test project does not reference System.IO.Compression
                var type = Type.GetType("System.IO.Compression.ZipArchive, System.IO.Compression, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
                var archive = Activator.CreateInstance(type, zip.Value);
                var names = ((System.Collections.IEnumerable)type.GetProperty("Entries").GetValue(archive)).Cast<object>().Select(e => (string)e.GetType().GetProperty("FullName").GetValue(e));
                // The folder appears as its own "Plans/" entry followed by its file, after the
                // top-level file.
                Assert.Equal(new[] { "a.txt", "Plans/", "Plans/x.txt" }, names);
            }
        }

        [Fact]
        public void RemoveSPGroupMembersTakesTheUserOutOfTheGroup()
        {
            var site = Site(j => j.Replace("'Email': 'anna@contoso.com' }", Crew));
            // The second address is not in the group; the run still succeeds, and the address only
            // shows up in the run's text.
            var run = FlowRun.Run(site, 1, FlowRun.Data<RemoveSPGroupMembersActionData>("{'ActionType':'REMOVE_SP_GROUP_MEMBERS','type':'Action','Title':'Leave'," +
                "'Group':'Crew','Members':'anna@contoso.com; ghost@contoso.com','SiteUrl':'','SiteUrlType':'CURRENTSITE'}"));
            Assert.True(run.Succeeded, run.ToString());
            Assert.Contains("ghost@contoso.com", run.ToString());
            using (var ctx = new ClientContext(site))
            {
                var users = ctx.Web.SiteGroups.GetById(8).Users;
                ctx.Load(users);
                ctx.ExecuteQuery();
                // The group's only member was removed, so its user collection must come back
                // empty.
                Assert.Empty(users);
            }
        }

        [Fact]
        public void StopSharingItemReturnsTheItemToTheListsPermissions()
        {
            // Item 1 is given its own role assignment, so it starts with unique permissions that
            // the action must reset.
            var site = Site(j => j.Replace("{ 'Id': 1, 'Values':", "{ 'Id': 1, 'HasUniqueRoleAssignments': true, 'RoleAssignments': [ { 'PrincipalId': 7, 'RoleDefinitionIds': [ 1073741827 ] } ], 'Values':"));
            var run = FlowRun.Run(site, 1, FlowRun.Data<StopSharingItemActionData>("{'ActionType':'STOP_SHARING_ITEM','type':'Action','Title':'Unshare','ListUrl':'" +
                FlowRun.TasksUrl(site) + "','ListUrlType':'CURRENTSITE','ItemId':'1'}"));
            Assert.True(run.Succeeded, run.ToString());
            using (var ctx = new ClientContext(site))
            {
                var item = ctx.Web.Lists.GetByTitle("Tasks").GetItemById(1);
                ctx.Load(item, i => i.HasUniqueRoleAssignments);
                ctx.ExecuteQuery();
                Assert.False(item.HasUniqueRoleAssignments);
            }
        }

        [Fact]
        public void SetFolderColorTagsTheFolderAndRefusesAnUnknownColour()
        {
            var site = Site(null, "Plans/x.txt");
            // Builds the step for one colour name on the Plans folder.
            string Color(string color) => "{'ActionType':'SET_FOLDER_COLOR','type':'Action','Title':'Color','FolderServerRelativeUrl':'" + Docs(site) + "/Plans','Color':'" + color + "'}";
            Assert.True(FlowRun.Run(site, 1, FlowRun.Data<SetFolderColorActionData>(Color("darkgreen"))).Succeeded);
            var wrong = FlowRun.Run(site, 1, FlowRun.Data<SetFolderColorActionData>(Color("Magenta")));
            // The refused colour is reported in the run's text instead of failing the earlier
            // assertion.
            Assert.Contains("Invalid color Magenta", wrong.ToString());
            using (var ctx = new ClientContext(site))
            {
                var folder = ctx.Web.GetFolderByServerRelativeUrl(Docs(site) + "/Plans").ListItemAllFields;
                ctx.Load(folder);
                ctx.ExecuteQuery();
                // The field is read after both runs, so the expected tag also shows that the
                // refused Magenta run left the folder's value alone.
                Assert.Equal(3L, Convert.ToInt64(folder["_ColorTag"]));
            }
        }

        [Fact]
        public void AddUsersToSiteAndAddSecureDomainsStopAtTheSiteCollectionCheck()
        {
            var site = Site();
            var users = FlowRun.Run(site, 1, FlowRun.Data<AddUsersToSiteActionData>("{'ActionType':'USERS_ADD_TO_SITE','type':'Action','Title':'Users'," +
                "'AddUsersToSite':'" + site + "','UserLoginNames':'bob@contoso.com'}"));
            var domains = FlowRun.Run(site, 1, FlowRun.Data<AddSecureDomainsActionData>("{'ActionType':'ADD_SECURE_DOMAINS','type':'Action','Title':'Domains'," +
                "'SiteCollectionUrl':'" + site + "','Domains':'contoso.com'}"));
            // Each action's step is looked up by its Title and must end in an execution error, not
            // succeed.
            Assert.Equal(LogType.EXECUTION_ERROR, users.StatusOf("Users"));
            Assert.Equal(LogType.EXECUTION_ERROR, domains.StatusOf("Domains"));
            Assert.Contains("is not supported", users.ToString() + domains.ToString());
        }

        [Fact]
        public void CopyJobCopiesTheFileAndReportsAFailedJobsError()
        {
            var site = Site(null, "a.txt", "Plans/x.txt");
            using (var ctx = new ClientContext(site))
            {
                // The manager is built directly, outside a flow, with the same client context for
                // both contexts and no cancellation.
                var manager = new CopyJobManager(new zenririx.SPApps.Common.ServerActions.ExecutionContext { ClientContext = ctx, AppPrincialContext = ctx, WebUrl = site }, CancellationToken.None);
                // Each call requests one copy of a single file into Plans, failing on a name
                // conflict. It blocks on the async call, and Single expects exactly one job back.
                CopyMigrationInfoExtended Job(string file) => manager.CreateJobAsync(new CopyJobRequest
                {
                    exportObjectUris = new[] { site + "/Shared Documents/" + file }, destinationUri = site + "/Shared Documents/Plans",
                    options = new CopyMigrationOptionsExtended { NameConflictBehavior = MigrationNameConflictBehavior.Fail }
                }).GetAwaiter().GetResult().Single();
                // The job gets a real id, and the copied file is already readable right after
                // creation.
                Assert.NotEqual(Guid.Empty, Job("a.txt").JobId);
                Assert.Equal("text of a.txt", Text(site, Docs(site) + "/Plans/a.txt"));
                // Creating a job for a missing file does not fail; the error only appears when its
                // status is checked, within one minute.
                var missing = Job("none.txt");
                var error = Assert.ThrowsAny<Exception>(() => manager.CheckJobStatusAsync(missing, TimeSpan.FromMinutes(1)).GetAwaiter().GetResult());
                Assert.Contains("File Not Found", error.Message);
            }
        }
    }
}
