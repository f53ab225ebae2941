/*
 * Runs more actions on item 1 of test sites through FlowRun and then checks the site's state
 * through a new ClientContext instead of reading action outputs. Each test shapes its site by
 * replacing fragments of the TestSite.Tasks JSON. A fragment that does not match that text exactly
 * is left unreplaced, so the site keeps its default shape.
 */
using System.Linq;
using Microsoft.SharePoint.Client;
using Xunit;
using zenririx.Common.ServiceData.Diagnostics;
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPApps.Common.ServerActions.Actions.AddPropertyBagValue;
using zenririx.SPApps.Common.ServerActions.Actions.AddSPGroupMembers;
using zenririx.SPApps.Common.ServerActions.Actions.UnarchiveItem;
using zenririx.Tests.CSOM;

namespace zenririx.Tests.Actions
{
    /// <summary>Part 002's group-member, property-bag, append-to-column and unarchive actions.</summary>
    public class MoreActionsTests
    {
        [Fact]
        public void AddSPGroupMembersAddsEachUserNamedByEmailToTheGroup()
        {
            // Appends a group Crew with Id 8 and no members to the site's users array.
            var site = TestSite.Create(TestSite.Tasks.Replace("'Email': 'anna@contoso.com' }",
                "'Email': 'anna@contoso.com' }, { 'Id': 8, 'IsGroup': true, 'Title': 'Crew', 'LoginName': 'Crew' }"));
            // Members holds emails separated by '; '; the group is looked up on the run's own
            // site, as the check below shows.
            var add = FlowRun.Data<AddSPGroupMembersActionData>("{'ActionType':'ADD_SP_GROUP_MEMBERS','type':'Action','Title':'Join'," +
                "'Group':'Crew','Members':'anna@contoso.com; bob@contoso.com','SiteUrl':'','SiteUrlType':'CURRENTSITE'}");
            var run = FlowRun.Run(site, 1, add);
            Assert.True(run.Succeeded, run.ToString());
            using (var ctx = new ClientContext(site))
            {
                var users = ctx.Web.SiteGroups.GetById(8).Users;
                ctx.Load(users);
                ctx.ExecuteQuery();
                // Both users are now members, in the order they were given in Members.
                Assert.Equal(new[] { "anna@contoso.com", "bob@contoso.com" }, users.ToList().Select(u => u.Email));
            }
        }

        /// <summary>
        /// The action stops at a connector check, the step named Bag is logged as EXECUTION_ERROR,
        /// and the web's property bag stays without the key Phase.
        /// </summary>
        [Fact]
        public void AddPropertyBagValueStopsAtTheConnectorCheckAndLeavesTheBag()
        {
            var site = FlowRun.NewSite();
            var bag = FlowRun.Data<AddPropertyBagValueActionData>("{'ActionType':'ADD_PROPERTY_BAG_VALUE','type':'Action','Title':'Bag'," +
                "'SiteUrl':'/','PropertyKey':'Phase','PropertyValue':'{{Status}}','IndexValue':'true'}");
            var run = FlowRun.Run(site, 1, bag);
            Assert.False(run.Succeeded);
            // StatusOf looks the step up by its Title.
            Assert.Equal(LogType.EXECUTION_ERROR, run.StatusOf("Bag"));
            using (var ctx = new ClientContext(site))
            {
                // AllProperties has to be loaded explicitly before FieldValueExists can read it.
                ctx.Load(ctx.Web, w => w.AllProperties);
                ctx.ExecuteQuery();
                Assert.False(ctx.Web.AllProperties.FieldValueExists("Phase"));
            }
        }

        /// <summary>TestSite.Tasks with a multi-choice column Tags ('red') and a multi-line column Notes ('first') on item 1.</summary>
        internal const string AppendColumns = "{ 'InternalName': 'Tags', 'Type': 'MultiChoice' }, { 'InternalName': 'Notes', 'Type': 'Note' }, { 'InternalName': 'Status', 'Type': 'Choice' }";

        /// <summary>
        /// Replaces the Status field definition with AppendColumns, which still includes Status,
        /// and seeds item 1 with Tags red and Notes first; the second Replace only matches if item
        /// 1's text in TestSite.Tasks is exactly as written.
        /// </summary>
        internal static string AppendSite() => TestSite.Create(TestSite.Tasks.Replace("{ 'InternalName': 'Status', 'Type': 'Choice' }", AppendColumns)
            .Replace("'Title': 'A', 'Status': 'Open',", "'Title': 'A', 'Status': 'Open', 'Tags': [ 'red' ], 'Notes': 'first',"));

        [Fact]
        public void AppendStepsAddToTheItemsChoiceAndMultiLineColumnsAndRefuseAnotherColumn()
        {
            var site = AppendSite();
            // Title doubles as the step name, while FieldName and Value are what the append action
            // works on.
            BaseActionData Append(string type, string field, string value) => FlowRun.Data<BaseActionData>("{'ActionType':'" + type + "','type':'Action'," +
                "'Title':'" + field + "','FieldName':'" + field + "','Value':'" + value + "'}");
            // Both steps run in one flow, in order, against the same item.
            var run = FlowRun.Run(site, 1, Append("AppendToChoiceFieldAction", "Tags", "blue"), Append("AppendToMultilineFieldAction", "Notes", "second {{Title}}"));
            Assert.True(run.Succeeded, run.ToString());
            using (var ctx = new ClientContext(site))
            {
                var item = ctx.Web.Lists.GetByTitle("Tasks").GetItemById(1);
                ctx.Load(item);
                ctx.ExecuteQuery();
                // The choice value is added to the existing values, not swapped for them.
                Assert.Equal(new[] { "red", "blue" }, (string[])item["Tags"]);
                // The multi-line append evaluates {{Title}} and joins with a newline: 'first' +
                // '\n' + 'second A'.
                Assert.Equal("first\nsecond A", item["Notes"]);
            }
            // A second run on the same site targets Status, a Choice column, which the multi-line
            // append refuses by name.
            var refused = FlowRun.Run(site, 1, Append("AppendToMultilineFieldAction", "Status", "x"));
            Assert.False(refused.Succeeded);
            Assert.Contains("The column Status is not a multi-line text column.", refused.ToString());
        }

        /// <summary>
        /// Builds a zip in memory with a.txt and docs/b.txt and uploads it as pack.zip. Unarchiving
        /// it creates a folder named after the zip without its extension, and the entry's own
        /// subfolder is recreated inside that folder.
        /// </summary>
        [Fact]
        public void UnarchiveItemExtractsTheZipIntoAFolderNamedAfterIt()
        {
            var site = FlowRun.NewSite();
            var docs = new System.Uri(site).AbsolutePath + "/Shared Documents";
            var zip = new System.IO.MemoryStream();
            // ZipArchive through reflection: the test project does not reference System.IO.Compression
            var type = System.Type.GetType("System.IO.Compression.ZipArchive, System.IO.Compression, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
            // Mode 1 is ZipArchiveMode.Create, converted through Enum.ToObject. leaveOpen true
            // keeps zip usable after the archive is disposed, and disposing writes the archive's
            // central directory, so ToArray below sees a complete zip.
            using (var archive = (System.IDisposable)System.Activator.CreateInstance(type, zip, System.Enum.ToObject(type.Assembly.GetType("System.IO.Compression.ZipArchiveMode"), 1), true))
                foreach (var name in new[] { "a.txt", "docs/b.txt" })
                {
                    var entry = type.GetMethod("CreateEntry", new[] { typeof(string) }).Invoke(archive, new object[] { name });
                    using (var w = new System.IO.StreamWriter((System.IO.Stream)entry.GetType().GetMethod("Open").Invoke(entry, null))) w.Write("text of " + name);
                }
            using (var ctx = new ClientContext(site))
            {
                // The unarchive step below names this upload by ListItemId 1.
                ctx.Web.GetFolderByServerRelativeUrl(docs).Files.Add(new FileCreationInformation { Url = "pack.zip", Content = zip.ToArray() });
                ctx.ExecuteQuery();
            }
            // TargetFolder '/' places the extracted folder at the library root, and ShouldOverride
            // is false.
            var unzip = FlowRun.Data<UnarchiveItemActionData>("{'ActionType':'UNARCHIVE_LIST_ITEM','type':'Action','Title':'Unzip','ListUrl':'" + docs +
                "','ListUrlType':'CURRENTSITE','ListItemId':'1','TargetListUrl':'" + docs + "','TargetFolder':'/','ShouldOverride':'false'}");
            var run = FlowRun.Run(site, 1, unzip);
            Assert.True(run.Succeeded, run.ToString());
            using (var ctx = new ClientContext(site))
            {
                // The nested entry lands under pack/docs.
                var file = ctx.Web.GetFileByServerRelativeUrl(docs + "/pack/docs/b.txt");
                var text = file.OpenBinaryStream();
                ctx.ExecuteQuery();
                Assert.Equal("text of docs/b.txt", new System.IO.StreamReader(text.Value).ReadToEnd());
            }
        }
    }
}
