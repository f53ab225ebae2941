/*
 * Runs flows built from action data on an item of the Tasks list of a fresh test site, through
 * FlowRun, and checks which items are left and the status logged for each step. FlowRun.Data
 * parses single-quoted JSON into the typed action data, and Delete and Add build the steps that
 * most tests reuse. The tests cover the list, permission and mail actions, the control steps
 * (condition, loop, scope, terminate), how a failure travels through the run, whether the factory
 * can make every action, and how a flow is rebuilt from stored rows.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using zenririx.SPApps.Common.ServerActions;
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.Common.ServiceData.Diagnostics;
using zenririx.SPApps.Common.ServerActions.Actions.AddListItem;
using zenririx.SPApps.Common.ServerActions.Actions.Condition;
using zenririx.SPApps.Common.ServerActions.Actions.LoopForeach;
using zenririx.SPApps.Common.ServerActions.Actions.Permissions.AddItemPermissions;
using zenririx.SPApps.Common.ServerActions.Actions.Permissions.BreakItemPermissions;
using zenririx.SPApps.Common.ServerActions.Actions.DeleteListItem;
using zenririx.SPApps.Common.ServerActions.Actions.SendMail;
using zenririx.SPApps.Common.ServerActions.Actions.TerminateFlow;
using zenririx.SPApps.Common.ServerActions.Actions.UpdateListItem;
using zenririx.Tests.CSOM;

namespace zenririx.Tests.Actions
{
    /// <summary>
    /// Flows run by the project's ActionsExecutor on an item of the Tasks list in the SharePoint
    /// stand-in (TestSite.Tasks: items 1 'A' Open, 2 'B' Closed, 3 folder 'Sub', 4 'C', 5 'D').
    /// </summary>
    public class ActionsEngineTests
    {
        /// <summary>
        /// The item id is a text expression, so tests can also pass several ids or one that cannot
        /// be parsed, such as "x". MoveToRecycleBin is false.
        /// </summary>
        static DeleteListItemActionData Delete(string site, string title, string id) => FlowRun.Data<DeleteListItemActionData>(
            "{'ActionType':'DELETE_LIST_ITEM','type':'Action','Title':'" + title + "','ListUrl':'" + FlowRun.TasksUrl(site) +
            "','ListUrlType':'CURRENTSITE','ListItemId':'" + id + "','MoveToRecycleBin':false}");

        /// <summary>
        /// Adds a Closed item to folder 'Sub'; the title may hold placeholders such as {{Title}},
        /// which are evaluated against the run's item.
        /// </summary>
        static AddListItemActionData Add(string site, string title) => FlowRun.Data<AddListItemActionData>(
            "{'ActionType':'ADD_LIST_ITEM','type':'Action','Title':'Add','ListUrl':'" + FlowRun.TasksUrl(site) +
            "','ListUrlType':'CURRENTSITE','Folder':'Sub','ContentTypeId':'0x01','FieldsData':{'Title':'" + title + "','Status':'Closed'}}");

        [Fact]
        public void AddListItemCreatesTheItemWithTheEvaluatedValuesInItsFolder()
        {
            var site = FlowRun.NewSite();
            var run = FlowRun.Run(site, 1, Add(site, "Copy of {{Title}}"));
            Assert.True(run.Succeeded, run.ToString());
            // The new item gets id 6, the next after the five seeded items, and its title is
            // evaluated from item 1 as "Copy of A".
            Assert.Equal("Copy of A", run.Items()[6]);
        }

        [Fact]
        public void UpdateListItemWritesTheEvaluatedValuesToTheItemsNamedByItsIdExpression()
        {
            var site = FlowRun.NewSite();
            // ListItemId '4;5' names two items to update.
            var update = FlowRun.Data<UpdateListItemActionData>("{'ActionType':'UPDATE_LIST_ITEM','type':'Action','Title':'Rename','ListUrl':'" +
                FlowRun.TasksUrl(site) + "','ListUrlType':'CURRENTSITE','ContentTypeId':'0x01','ListItemId':'4;5','UpdateBehavior':2," +
                "'FieldsData':{'Title':'After {{Title}}'}}");
            var run = FlowRun.Run(site, 1, update);
            Assert.True(run.Succeeded, run.ToString());
            // {{Title}} comes from the run's item 1, not from each updated item, so both get
            // "After A" and item 1 stays "A".
            Assert.Equal(new[] { "A", "After A", "After A" }, new[] { run.Items()[1], run.Items()[4], run.Items()[5] });
        }

        [Fact]
        public void UpdateListItemWritesADateIntoADateFieldTheItemLeftEmpty()
        {
            var site = FlowRun.NewSite();
            // Item 2 has no Due; the value written comes from item 1 through {{Due}}.
            var update = FlowRun.Data<UpdateListItemActionData>("{'ActionType':'UPDATE_LIST_ITEM','type':'Action','Title':'Date','ListUrl':'" +
                FlowRun.TasksUrl(site) + "','ListUrlType':'CURRENTSITE','ContentTypeId':'0x01','ListItemId':'2','UpdateBehavior':2,'FieldsData':{'Due':'{{Due}}'}}");
            var run = FlowRun.Run(site, 1, update);
            Assert.True(run.Succeeded, run.ToString());
            using (var ctx = new Microsoft.SharePoint.Client.ClientContext(site))
            {
                var item = ctx.Web.Lists.GetByTitle("Tasks").GetItemById(2);
                ctx.Load(item);
                ctx.ExecuteQuery();
                Assert.NotNull(item["Due"]);
            }
        }

        [Fact]
        public void BreakItemPermissionsGivesTheItemsTheirOwnPermissions()
        {
            var site = FlowRun.NewSite();
            var breakPermissions = FlowRun.Data<BreakItemPermissionsActionData>("{'ActionType':'BREAK_ITEM_PERMISSIONS','type':'Action','Title':'Own','ListUrl':'" +
                FlowRun.TasksUrl(site) + "','ListUrlType':'CURRENTSITE','ListItemId':'2','ClearSubscopes':'true','CopyRoleAssignments':'false'}");
            var run = FlowRun.Run(site, 1, breakPermissions);
            Assert.True(run.Succeeded, run.ToString());
            using (var ctx = new Microsoft.SharePoint.Client.ClientContext(site))
            {
                var items = new[] { 1, 2 }.Select(id => ctx.Web.Lists.GetByTitle("Tasks").GetItemById(id)).ToArray();
                foreach (var item in items) ctx.Load(item, i => i.HasUniqueRoleAssignments);
                ctx.ExecuteQuery();
                // Only the named item 2 breaks inheritance; item 1, the item the run is on, keeps
                // inheriting.
                Assert.Equal(new[] { false, true }, items.Select(i => i.HasUniqueRoleAssignments));
            }
        }

        [Fact]
        public void BreakItemPermissionsCopiesTheSitesPermissionsWhenAskedTo()
        {
            // Adds one role assignment to the Projects web. The search text has to appear exactly
            // in TestSite.Tasks, or Replace changes nothing and the copied set is empty.
            var site = TestSite.Create(TestSite.Tasks.Replace("'Webs': [ { 'Title': 'Projects',",
                "'Webs': [ { 'Title': 'Projects', 'RoleAssignments': [ { 'PrincipalId': 7, 'RoleDefinitionIds': [ 1073741826 ] } ],"));
            // Same break, but with CopyRoleAssignments true and ClearSubscopes false.
            var breakPermissions = FlowRun.Data<BreakItemPermissionsActionData>("{'ActionType':'BREAK_ITEM_PERMISSIONS','type':'Action','Title':'Own','ListUrl':'" +
                FlowRun.TasksUrl(site) + "','ListUrlType':'CURRENTSITE','ListItemId':'2','ClearSubscopes':'false','CopyRoleAssignments':'true'}");
            var run = FlowRun.Run(site, 1, breakPermissions);
            Assert.True(run.Succeeded, run.ToString());
            using (var ctx = new Microsoft.SharePoint.Client.ClientContext(site))
            {
                var item = ctx.Web.Lists.GetByTitle("Tasks").GetItemById(2);
                ctx.Load(item, i => i.HasUniqueRoleAssignments);
                ctx.ExecuteQuery();
                Assert.True(item.HasUniqueRoleAssignments);
                // Single proves the item got only the site's one assignment after the copy.
                Assert.Single(item.RoleAssignments); // the site's one assignment, copied
            }
        }

        [Fact]
        public void AddItemPermissionsGivesTheUserNamedByEmailTheLevelOnTheItem()
        {
            var site = FlowRun.NewSite();
            var grant = FlowRun.Data<AddItemPermissionsActionData>("{'ActionType':'ADD_ITEM_PERMISSIONS','type':'Action','Title':'Grant','ListUrl':'" +
                FlowRun.TasksUrl(site) + "','ListUrlType':'CURRENTSITE','ListItemId':'2','PermissionLevel':'Read','UserOrGroup':'anna@contoso.com'}");
            var run = FlowRun.Run(site, 1, grant);
            Assert.True(run.Succeeded, run.ToString());
            using (var ctx = new Microsoft.SharePoint.Client.ClientContext(site))
            {
                var item = ctx.Web.Lists.GetByTitle("Tasks").GetItemById(2);
                ctx.Load(item, i => i.HasUniqueRoleAssignments);
                var anna = item.RoleAssignments.GetByPrincipal(ctx.Web.SiteUsers.GetById(7));
                ctx.Load(anna);
                ctx.ExecuteQuery();
                Assert.True(item.HasUniqueRoleAssignments);
                // The user's bindings on the item are exactly the Read level.
                Assert.Equal(new[] { "Read" }, anna.RoleDefinitionBindings.ToList().Select(d => d.Name));
            }
        }

        [Fact]
        public void SendMailSendsTheEvaluatedMessageThroughTheSite()
        {
            var site = FlowRun.NewSite();
            var mail = FlowRun.Data<SendMailActionData>("{'ActionType':'SEND_MAIL','type':'Action','Title':'Tell','From':'flows@contoso.com'," +
                "'To':'anna@contoso.com;bob@contoso.com','CC':'','BCC':'','Subject':'Task {{Title}} is {{Status}}','Body':'Hello {{Title}}','SendAsText':true}");
            var run = FlowRun.Run(site, 1, mail);
            Assert.True(run.Succeeded, run.ToString());
            // Single shows the two recipients went in one mail, not one mail each.
            var sent = Microsoft.SharePoint.Client.StandIn.SiteStore.Open(site).SentMails.Single();
            Assert.Equal("Task A is Open", (string)sent["Subject"]);
            Assert.Equal(new[] { "anna@contoso.com", "bob@contoso.com" }, sent["To"].ToObject<string[]>());
        }

        [Fact]
        public void LoopForeachRunsItsActionsOncePerElement()
        {
            var site = FlowRun.NewSite();
            // IteratingArray evaluates to two elements, so the nested Add runs twice and creates
            // items 6 and 7.
            var loop = FlowRun.Data<LoopForeachActionData>("{'ActionType':'LOOP_FOREACH','type':'Action','Title':'Twice','IteratingArray':'={ return [1, 2]; }'}");
            loop.Actions = new List<BaseActionData> { Add(site, "Copy of {{Title}}") };
            var run = FlowRun.Run(site, 1, loop);
            Assert.True(run.Succeeded, run.ToString());
            Assert.Equal(new[] { "Copy of A", "Copy of A" }, new[] { run.Items()[6], run.Items()[7] });
        }

        [Fact]
        public void DeleteListItemRemovesTheItemNamedByItsIdExpression()
        {
            var site = FlowRun.NewSite();
            var run = FlowRun.Run(site, 1, Delete(site, "Delete B", "2"));
            Assert.True(run.Succeeded, run.ToString());
            // Item 2 is gone and the other ids are still in order.
            Assert.Equal(new[] { 1, 3, 4, 5 }, run.Items().Keys);
        }

        [Theory]
        [InlineData(1, 2)] // item 1 is Open: the yes branch deletes item 2
        [InlineData(2, 4)] // item 2 is Closed: the no branch deletes item 4
        public void ConditionRunsTheBranchItsExpressionSelects(int itemId, int deleted)
        {
            var site = FlowRun.NewSite();
            // Inside the C# string, \\' becomes \', an escaped quote within the single-quoted JSON
            // value.
            var condition = FlowRun.Data<ConditionActionData>("{'ActionType':'CONDITION','type':'Action','Title':'Is open','Condition':'={{Status}} == \\'Open\\''}");
            condition.IfYes.Add(Delete(site, "Delete 2", "2"));
            condition.IfNo.Add(Delete(site, "Delete 4", "4"));
            var run = FlowRun.Run(site, itemId, condition);
            Assert.True(run.Succeeded, run.ToString());
            Assert.DoesNotContain(deleted, run.Items().Keys);
            // Four of the five items remain, so exactly one branch ran.
            Assert.Equal(4, run.Items().Count);
        }

        [Fact]
        public void TerminateFlowStopsTheStepsAfterIt()
        {
            var site = FlowRun.NewSite();
            var terminate = FlowRun.Data<TerminateFlowActionData>("{'ActionType':'TERMINATE_FLOW','type':'Action','Title':'Stop','Status':'Warning','Message':'done early'}");
            // The first delete runs, the terminate stops the run, and item 4 is kept.
            var run = FlowRun.Run(site, 1, Delete(site, "Delete 2", "2"), terminate, Delete(site, "Delete 4", "4"));
            Assert.Equal(new[] { 1, 3, 4, 5 }, run.Items().Keys);
            // A terminate with Status 'Warning' is logged as EXECUTION_WARNING.
            Assert.Equal(LogType.EXECUTION_WARNING, run.StatusOf("Stop"));
        }

        [Fact]
        public void AFailingStepFailsTheItemAndTheStepsAfterItDoNotRun()
        {
            var site = FlowRun.NewSite();
            // The first step cannot parse "x"; the whole run fails and the second delete never
            // runs.
            var run = FlowRun.Run(site, 1, Delete(site, "Delete bad", "x"), Delete(site, "Delete 4", "4"));
            Assert.False(run.Succeeded);
            Assert.Equal(LogType.EXECUTION_ERROR, run.StatusOf("Delete bad"));
            Assert.Contains(4, run.Items().Keys);
        }

        [Fact]
        public void AScopeCatchesAFailingStepAndRunsItsFailureBranch()
        {
            var site = FlowRun.NewSite();
            // A scope runs its Actions, then HasFailed if one of them failed, or IsSuccessful if
            // none did.
            var scope = FlowRun.Data<ScopeActionData>("{'ActionType':'SCOPE','type':'Action','Title':'Try'}");
            scope.Actions.Add(Delete(site, "Delete bad", "x"));
            scope.HasFailed.Add(Delete(site, "Delete 4", "4"));
            scope.IsSuccessful.Add(Delete(site, "Delete 5", "5"));
            var run = FlowRun.Run(site, 1, scope, Delete(site, "Delete 2", "2"));
            Assert.True(run.Succeeded, run.ToString());
            // The scope's own entry is logged under its title followed by " - ", and a caught
            // failure shows up as a warning there.
            Assert.Equal(LogType.EXECUTION_WARNING, run.StatusOf("Try - "));
            // The failure branch deleted item 4 and the step after the scope deleted item 2; item
            // 5 is kept because the success branch did not run.
            Assert.Equal(new[] { 1, 3, 5 }, run.Items().Keys);
        }

        [Fact]
        public void EveryActionDataClassWithAnExecutorIsMadeByTheFactoryForItsType()
        {
            var factory = new ActionsFactory();
            var made = System.Enum.GetValues(typeof(ActionTypes)).Cast<ActionTypes>()
                .Select(t => { try { return factory.GetAction(t).GetType(); } catch (System.Exception) { return null; } }).ToList();
            // Concrete action data classes that override GetExecutor, which are the ones that can
            // run.
            var classes = typeof(BaseActionData).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(BaseActionData)) && !t.IsAbstract
                && t.GetMethod(nameof(BaseActionData.GetExecutor)).DeclaringType != typeof(BaseActionData));
            // Except leaves the classes the factory makes for no enum value; FullName puts their
            // names in the failure message.
            Assert.Empty(classes.Except(made).Select(t => t.FullName));
        }

        [Fact]
        public void AStoredFlowIsReadThroughTheFactoryInOrderWithItsNestedSteps()
        {
            var site = FlowRun.NewSite();
            string delete(string id) => "{'ActionType':'DELETE_LIST_ITEM','type':'Action','Title':'Delete " + id + "','ListUrl':'" +
                FlowRun.TasksUrl(site) + "','ListUrlType':'CURRENTSITE','ListItemId':'" + id + "','MoveToRecycleBin':false}";
            // Stored rows hold real JSON, so single quotes are swapped for double ones before the
            // tree is built; the rows are given out of order.
            var rows = new[]
            {
                new ActionInfo(2, ("{'ActionType':'CONDITION','type':'Action','Title':'Is open','Condition':'={{Status}} == \\'Open\\''," +
                    "'IfYes':[" + delete("2") + "],'IfNo':[" + delete("4") + "]}").Replace('\'', '"'), null, 2),
                new ActionInfo(1, delete("5").Replace('\'', '"'), null, 1),
                new ActionInfo(3, delete("1").Replace('\'', '"'), 2, 3),
            };
            var flow = ActionTypesProvider.BuildActionsTree(rows);
            // The top level comes out as "Delete 5" then "Is open", followed by the condition's
            // two branch steps from its JSON; the row with 2 as its third value is not in the
            // list.
            Assert.Equal(new[] { "Delete 5", "Is open", "Delete 2", "Delete 4" }, ActionTypesProvider.ConvertActionsTreeToList(flow, true).Select(a => a.Title));
            var run = FlowRun.Run(site, 1, flow.ToArray());
            Assert.True(run.Succeeded, run.ToString());
            // Item 5 is deleted, and item 2 too, by the yes branch, since item 1 is Open; items 4
            // and 1 are kept.
            Assert.Equal(new[] { 1, 3, 4 }, run.Items().Keys);
        }
    }
}
