/*
 * Tests that build action data from an anonymous object, serialize it to JSON and read it back
 * through ActionSerializer, then run the action with FlowRun on item 1 of a fresh test site. Each
 * test checks the action's published outputs, what the action wrote to the site, or the mails the
 * site store recorded. Data asserts the concrete class, so a wrong ActionType fails before any
 * run. Outputs appends a Probe step. Steps run in order, so when the Probe's Taker executes, the
 * action has already stored its outputs under its InternalName in ActionsOutput, and the Taker
 * copies them into the Probe's Outputs field for the test to read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
    /// HTTP, mail v2, store-file and "get" actions of part 002, run by FlowRun on item 1 ('A', Open) of
    /// TestSite.Tasks; a probe step after the action takes its outputs.
    /// </summary>
    public class HttpActionsTests
    {
        /// <summary>Data of an action type from its settings (an anonymous object), as a flow stores them, read through ActionSerializer.</summary>
        static BaseActionData Data(string type, object settings)
        {
            // The settings take the same JSON path a stored flow takes, and ActionSerializer
            // chooses the concrete data class from that JSON alone.
            var data = ActionSerializer.Deserialize(JsonConvert.SerializeObject(settings));
            // Comparing the full type name makes every test state the class it expects, so a
            // mismatch between ActionType and class is reported here rather than surfacing as a
            // confusing run failure.
            Assert.Equal("zenririx.SPApps.Common.ServerActions.Actions." + type, data.GetType().FullName);
            return data;
        }

        /// <summary>Runs the action on item 1 of the site, then a probe step that takes the action's outputs.</summary>
        static Dictionary<string, object> Outputs(string site, BaseActionData action)
        {
            // Of must equal the action's InternalName, because that is the key the Probe looks up
            // in ActionsOutput; an action data object without an InternalName leaves the Probe
            // reading a key that holds nothing.
            var probe = new Probe { Title = "Probe", type = "Action", Type = "SET_VARIABLE", Of = action.InternalName };
            var run = FlowRun.Run(site, 1, action, probe);
            // run.ToString() is passed as the assertion message, so a failed run prints its log in
            // the test result.
            Assert.True(run.Succeeded, run.ToString());
            // The Taker fills this field during the run; it stays null if the probe step never
            // executed.
            return probe.Outputs;
        }

        /// <summary>
        /// The CAML lets through only items with Score of at least 5 and a Status other than Gone,
        /// ordered by Score descending, so B (9) comes before A (5); the HTML table's columns
        /// follow the ViewFields order, Title then Score.
        /// </summary>
        [Fact]
        public void GetItemsOutputsTheItemsOfTheCamlQueryAndTheirTable()
        {
            var site = FlowRun.NewSite();
            var outputs = Outputs(site, Data("GetItems.GetItemsActionData", new { ActionType = "GET_ITEMS", type = "Action", Title = "Get", InternalName = "Get",
                ListUrl = FlowRun.TasksUrl(site), ListUrlType = "CURRENTSITE", CAMLQuery = "<View><Query><Where><And><Geq><FieldRef Name=\"Score\" /><Value Type=\"Number\">5</Value></Geq>" +
                "<Neq><FieldRef Name=\"Status\" /><Value Type=\"Choice\">Gone</Value></Neq></And></Where>" +
                "<OrderBy><FieldRef Name=\"Score\" Ascending=\"FALSE\" /></OrderBy></Query><ViewFields><FieldRef Name=\"Title\" /><FieldRef Name=\"Score\" /></ViewFields></View>" }));
            Assert.Equal(new[] { "B", "A" }, ((object[])outputs["Items"]).Select(i => ((IDictionary<string, object>)i)["Title"]));
            // The table has one header row from the view fields and one row per returned item, in
            // the same order as Items.
            Assert.Equal("<table><tr><th>Title</th><th>Score</th></tr><tr><td>B</td><td>9</td></tr><tr><td>A</td><td>5</td></tr></table>", outputs["HtmlTable"]);
        }

        [Fact]
        public void StoreFileSavesTheEvaluatedContentIntoTheLibraryFolder()
        {
            var site = FlowRun.NewSite();
            var docs = new Uri(site).AbsolutePath + "/Shared Documents";
            // Source and FileName are both evaluated against item 1, whose Title is A; with
            // SourceType CONTENT, the evaluated Source is the file's text.
            var outputs = Outputs(site, Data("StoreFile.StoreFileActionData", new { ActionType = "STORE_FILE", type = "Action", Title = "Store", InternalName = "Store",
                ListUrl = docs, ListUrlType = "CURRENTSITE", SourceType = "CONTENT", Source = "Notes of {{Title}}", TargetFolder = "Reports", FileName = "notes {{Title}}" }));
            // The stored name gets a .txt extension, so 'notes {{Title}}' becomes notes A.txt
            // inside the Reports folder.
            Assert.Equal(docs + "/Reports/notes A.txt", outputs["ServerRelativeUrl"]);
            using (var ctx = new ClientContext(site))
            {
                // OpenBinaryStream returns a ClientResult whose Value is filled only once
                // ExecuteQuery has run.
                var text = ctx.Web.GetFileByServerRelativeUrl(docs + "/Reports/notes A.txt").OpenBinaryStream();
                ctx.ExecuteQuery();
                Assert.Equal("Notes of A", new StreamReader(text.Value).ReadToEnd());
            }
        }

        /// <summary>
        /// With SourceType FILEPATH, a path relative to the site resolves inside it, while a
        /// server-relative path under another site is refused and fails the run.
        /// </summary>
        [Fact]
        public void StoreFileCopiesAFileOfTheSiteNamedByItsPathButNoneOfAnotherSite()
        {
            var site = FlowRun.NewSite();
            var docs = new Uri(site).AbsolutePath + "/Shared Documents";
            using (var ctx = new ClientContext(site))
            {
                // Seeds the source file; ExecuteQuery commits the upload before the flow starts.
                ctx.Web.GetFolderByServerRelativeUrl(docs).Files.Add(new FileCreationInformation { Url = "plan.txt", Content = Encoding.UTF8.GetBytes("the plan") });
                ctx.ExecuteQuery();
            }
            // A local builder, so the two runs differ only in Source; FileName {{Title}} evaluates
            // to A, and the copy is stored as Copies/A.txt.
            BaseActionData Store(string source) => Data("StoreFile.StoreFileActionData", new { ActionType = "STORE_FILE", type = "Action", Title = "Store",
                InternalName = "Store", ListUrl = docs, ListUrlType = "CURRENTSITE", SourceType = "FILEPATH", Source = source, TargetFolder = "Copies", FileName = "{{Title}}" });
            Assert.Equal(docs + "/Copies/A.txt", Outputs(site, Store("Shared Documents/plan.txt"))["ServerRelativeUrl"]);
            // This run has no probe, because it is expected to fail; the refusal is read from the
            // run's log text.
            var run = FlowRun.Run(site, 1, Store("/sites/elsewhere/Shared Documents/plan.txt"));
            Assert.False(run.Succeeded);
            Assert.Contains("Reading files is allowed only within the site current action runs", run.ToString());
        }

        /// <summary>
        /// To mixes a plain address and a claims login. The login resolves to its email, giving two
        /// recipients. CC keeps only the address from 'Carl &lt;...&gt;'. ReplyTo becomes the
        /// sender. The relative link in Body is made absolute against the site's host.
        /// </summary>
        [Fact]
        public void SendMailV2SendsThroughTheSiteWithLoginsResolvedAndLinksMadeAbsolute()
        {
            var site = FlowRun.NewSite();
            var outputs = Outputs(site, Data("SendMailV2.SendMailV2ActionData", new { ActionType = "SEND_MAIL_V2", type = "Action", Title = "Mail", InternalName = "Mail",
                To = "anna@contoso.com; i:0#.f|membership|bob@contoso.com", CC = "Carl <carl@contoso.com>", BCC = "audit@contoso.com", ReplyTo = "flows@contoso.com",
                Subject = "Task {{Title}}", Body = "<a href=\"/sites/x/task.aspx\">{{Status}}</a>", Attachments = "none" }));
            // SiteStore records the mails the site sent; Single also asserts that exactly one mail
            // went out.
            var sent = Microsoft.SharePoint.Client.StandIn.SiteStore.Open(site).SentMails.Single();
            Assert.Equal(new[] { "anna@contoso.com", "bob@contoso.com" }, sent["To"].ToObject<string[]>());
            Assert.Equal(new[] { "carl@contoso.com" }, sent["CC"].ToObject<string[]>());
            Assert.Equal("flows@contoso.com", (string)sent["From"]);
            Assert.Equal("Task A", (string)sent["Subject"]);
            // {{Status}} evaluates to Open for item 1, and the href gains the site's scheme, host
            // and port.
            Assert.Equal("<a href=\"http://127.0.0.1:8089/sites/x/task.aspx\">Open</a>", (string)sent["Body"]);
            // The To output lists each recipient as a name followed by the address in angle
            // brackets; no name is known here, which leaves only a space before each bracket.
            Assert.Equal(" <anna@contoso.com>,  <bob@contoso.com>", outputs["To"]);
        }

        /// <summary>
        /// An address that does not parse makes the send fail; the action then mails a notice only
        /// to Fallback and still reports the run as failed.
        /// </summary>
        [Fact]
        public void SendMailV2ThatFailsSendsTheFailureNoticeToTheFallbackRecipients()
        {
            var site = FlowRun.NewSite();
            var run = FlowRun.Run(site, 1, Data("SendMailV2.SendMailV2ActionData", new { ActionType = "SEND_MAIL_V2", type = "Action", Title = "Mail",
                To = "not an address", CC = "carl@contoso.com", BCC = "audit@contoso.com", ReplyTo = "flows@contoso.com", Subject = "Task {{Title}}", Body = "Hi",
                Attachments = "none", Fallback = "admin@contoso.com" }));
            Assert.False(run.Succeeded);
            // The notice is the only mail sent, so the original recipients in CC and BCC receive
            // nothing.
            var notice = Microsoft.SharePoint.Client.StandIn.SiteStore.Open(site).SentMails.Single();
            Assert.Equal(new[] { "admin@contoso.com" }, notice["To"].ToObject<string[]>());
            Assert.Equal("Send Mail Failure Notification: Task A", (string)notice["Subject"]);
            // The notice body names the field (To) and the value that failed to parse.
            Assert.Contains("To: Message error: not an address", (string)notice["Body"]);
        }

        /// <summary>
        /// The site adds a Department to Anna's profile, a user Bob with Id 10, and three groups
        /// that name their members by user Id: Crew and Reviewers hold 7, and Office holds 10.
        /// </summary>
        [Fact]
        public void GetUserProfileAndSPGroupsOutputTheUsersProfileAndTheUsersOwnGroups()
        {
            var site = TestSite.Create(TestSite.Tasks.Replace("'Email': 'anna@contoso.com' }", "'Email': 'anna@contoso.com', 'Profile': { 'Department': 'Sales' } }," +
                " { 'Id': 10, 'LoginName': 'i:0#.f|membership|bob@contoso.com', 'Title': 'Bob', 'Email': 'bob@contoso.com' }," +
                " { 'Id': 8, 'IsGroup': true, 'Title': 'Crew', 'LoginName': 'Crew', 'Members': [ 7 ] }, { 'Id': 9, 'IsGroup': true, 'Title': 'Reviewers', 'LoginName': 'Reviewers', 'Members': [ 7 ] }," +
                " { 'Id': 11, 'IsGroup': true, 'Title': 'Office', 'LoginName': 'Office', 'Members': [ 10 ] }"));
            var profile = Outputs(site, Data("GetUserProfile.GetUserProfileActionData", new { ActionType = "USER_PROFILE_GET", type = "Action", Title = "Profile",
                InternalName = "Profile", User = "i:0#.f|membership|anna@contoso.com" }));
            // UserProfile is a string-to-string map; the properties checked are PreferredName and
            // the seeded Department.
            var properties = (IDictionary<string, string>)profile["UserProfile"];
            Assert.Equal(new[] { "Anna", "Sales" }, new[] { properties["PreferredName"], properties["Department"] });
            // Unlike the profile step, which is given a claims login, the group step is given a
            // plain email.
            BaseActionData Groups(string user) => Data("GetUserSPGroups.GetUserSPGroupsActionData", new { ActionType = "USER_SP_GROUPS_GET", type = "Action",
                Title = "Groups", InternalName = "Groups", User = user });
            Assert.Equal(new[] { "Crew" }, (string[])Outputs(site, Groups("anna@contoso.com"))["UserGroups"]); // Reviewers left out
            // Bob belongs only to Office, which shows that each user gets only the groups listing
            // their own Id.
            Assert.Equal(new[] { "Office" }, (string[])Outputs(site, Groups("bob@contoso.com"))["UserGroups"]);
        }

        /// <summary>
        /// The flow runs on a new site, but SiteUrl names another site titled Archive; with
        /// ONANYSITE, the groups come from that other site. Each output is an object read through
        /// reflection for its Name, which is the site title followed by Owners, Members or
        /// Visitors.
        /// </summary>
        [Fact]
        public void GetSiteAssociatedGroupsOutputsTheGroupsOfTheSiteNamedByItsUrl()
        {
            var other = TestSite.Create(TestSite.Tasks.Replace("'Title': 'Projects'", "'Title': 'Archive'"));
            var outputs = Outputs(FlowRun.NewSite(), Data("GetSiteAssociatedGroups.GetSiteAssociatedGroupsActionData", new { ActionType = "SITE_ASSOCIATED_GROUPS_GET",
                type = "Action", Title = "Associated", InternalName = "Associated", SiteUrl = new Uri(other).AbsolutePath, SiteUrlType = "ONANYSITE" }));
            Assert.Equal(new[] { "Archive Owners", "Archive Members", "Archive Visitors" },
                new[] { "Owners", "Members", "Visitors" }.Select(g => (string)outputs[g].GetType().GetProperty("Name").GetValue(outputs[g])));
        }

        /// <summary>
        /// Same as the previous test, but SiteUrl is the absolute url instead of its
        /// server-relative path; both resolve to the Archive site.
        /// </summary>
        [Fact]
        public void GetSiteAssociatedGroupsTakesTheSiteByItsAbsoluteUrl()
        {
            var other = TestSite.Create(TestSite.Tasks.Replace("'Title': 'Projects'", "'Title': 'Archive'"));
            var outputs = Outputs(FlowRun.NewSite(), Data("GetSiteAssociatedGroups.GetSiteAssociatedGroupsActionData", new { ActionType = "SITE_ASSOCIATED_GROUPS_GET",
                type = "Action", Title = "Associated", InternalName = "Associated", SiteUrl = other, SiteUrlType = "ONANYSITE" }));
            Assert.Equal("Archive Owners", (string)outputs["Owners"].GetType().GetProperty("Name").GetValue(outputs["Owners"]));
        }

        /// <summary>A step that takes the outputs an earlier step published under its internal name.</summary>
        sealed class Probe : BaseActionData
        {
            public string Of;
            public Dictionary<string, object> Outputs;
            /// <summary>
            /// GetExecutor gives the runner a Taker bound to this data object, so the Taker can
            /// write into Outputs.
            /// </summary>
            public override BaseAction GetExecutor(zenririx.SPApps.Common.ServerActions.ActionsRunner.ExecuteActionsRunnerData runnerData) => new Taker(this, runnerData);

            sealed class Taker : BaseAction
            {
                readonly Probe probe;
                public Taker(Probe probe, zenririx.SPApps.Common.ServerActions.ActionsRunner.ExecuteActionsRunnerData runnerData) : base(probe, runnerData) { this.probe = probe; }
                protected override Task ExecuteActionAsync(ListItem item, List<zenririx.SPApps.Common.ServerExpressions.ExpressionEvaluationResult> results)
                {
                    // ActionsOutput holds each earlier step's outputs keyed by internal name; the
                    // cast expects the action to have stored a Dictionary<string, object>.
                    probe.Outputs = (Dictionary<string, object>)ContextData.ActionsOutput.getValue(probe.Of, null);
                    // Nothing here runs asynchronously, so a completed task is returned.
                    return Task.CompletedTask;
                }
            }
        }
    }
}
