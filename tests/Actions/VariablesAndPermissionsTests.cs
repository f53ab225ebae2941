/*
 * Runs variable and item-permission actions through FlowRun on item 1 of a fresh Tasks site and
 * checks the results. Variable tests finish with a Probe step that copies every run variable and
 * the outputs of the step named Set. Permission tests read each item's HasUniqueRoleAssignments
 * back over CSOM. The last test checks that a SET_PERMISSION_LEVEL step fails with an execution
 * error.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using Xunit;
using zenririx.Common.ServiceData.Diagnostics;
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPApps.Common.ServerActions.Actions.InitializeVariables;
using zenririx.SPApps.Common.ServerActions.Actions.Permissions.BreakItemPermissions;
using zenririx.SPApps.Common.ServerActions.Actions.Permissions.ResetItemPermissions;
using zenririx.SPApps.Common.ServerActions.Actions.SetPermissionLevel;
using zenririx.SPApps.Common.ServerActions.Actions.SetVariable;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.Tests.Actions
{
    /// <summary>
    /// Variables and permission actions of part 002, run by FlowRun on item 1 ('A', Open, Score 5) of TestSite.Tasks;
    /// a probe step after the actions takes the run's variables and outputs.
    /// </summary>
    public class VariablesAndPermissionsTests
    {
        /// <summary>
        /// Every step built here is named Set, which is the fixed name Probe reads outputs from.
        /// </summary>
        static SetVariableActionData Set(string name, string value) => FlowRun.Data<SetVariableActionData>(
            "{'ActionType':'SET_VARIABLE','type':'Action','Title':'Set','InternalName':'Set','Name':'" + name + "','Value':'" + value + "'}");

        /// <summary>A step that takes the run's variables (as the [[@Variables.name]] placeholder reads them) and a step's outputs.</summary>
        sealed class Probe : BaseActionData
        {
            public readonly Dictionary<string, object> Variables = new Dictionary<string, object>();
            public Dictionary<string, object> Outputs;
            public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData) => new Taker(this, runnerData);

            sealed class Taker : BaseAction
            {
                readonly Probe probe;
                public Taker(Probe probe, ExecuteActionsRunnerData runnerData) : base(probe, runnerData) { this.probe = probe; }
                protected override Task ExecuteActionAsync(ListItem item, List<ExpressionEvaluationResult> results)
                {
                    // Copies each variable's value as it stands when the probe runs, so the probe
                    // must be the last step.
                    foreach (var name in ContextData.Variables.GetNames()) probe.Variables[name] = ContextData.Variables.GetValue(name);
                    // The step name Set is fixed, so Outputs is only meaningful in runs containing
                    // a step built by Set.
                    probe.Outputs = (Dictionary<string, object>)ContextData.ActionsOutput.getValue("Set", null);
                    return Task.CompletedTask;
                }
            }
        }

        /// <summary>
        /// Init gives who the value A and n the value ={{Score}} * 2. With Score 5 the expression
        /// evaluates to 10. Set then overwrites who with Set by A, and it also outputs that text as
        /// VariableValue.
        /// </summary>
        [Fact]
        public void InitializeVariablesThenSetVariableGiveTheRunItsVariables()
        {
            var init = FlowRun.Data<InitializeVariablesActionData>("{'ActionType':'INITALIZE_VARIABLES','type':'Action','Title':'Init'," +
                "'Variables':[{'VariableName':'who','Value':'{{Title}}'},{'VariableName':'n','Value':'={{Score}} * 2'}]}");
            // Probe has no constructor of its own, so the initializer supplies the title and type
            // fields a step needs.
            var probe = new Probe { Title = "Probe", type = "Action", Type = "SET_VARIABLE" };
            var run = FlowRun.Run(FlowRun.NewSite(), 1, init, Set("who", "Set by {{Title}}"), probe);
            Assert.True(run.Succeeded, run.ToString());
            Assert.Equal("Set by A|10", probe.Variables["who"] + "|" + probe.Variables["n"]);
            Assert.Equal("Set by A", probe.Outputs["VariableValue"]);
        }

        /// <summary>
        /// Without a prior INITALIZE_VARIABLES step, setting who fails the run with the action's
        /// own message.
        /// </summary>
        [Fact]
        public void SetVariableFailsOnAVariableNeverInitialized()
        {
            var run = FlowRun.Run(FlowRun.NewSite(), 1, Set("who", "{{Title}}"));
            Assert.False(run.Succeeded);
            Assert.Contains("who is not initilized", run.ToString());
        }

        /// <summary>
        /// Break gives items 2, 4 and 5 unique permissions. Reset takes 2;{{Score}}, which becomes
        /// 2;5, so only item 4 still has unique permissions afterwards.
        /// </summary>
        [Fact]
        public void ResetItemPermissionsGivesTheNamedItemsBackTheListsPermissions()
        {
            var site = FlowRun.NewSite();
            string list = "'ListUrl':'" + FlowRun.TasksUrl(site) + "','ListUrlType':'CURRENTSITE'";
            var own = FlowRun.Data<BreakItemPermissionsActionData>("{'ActionType':'BREAK_ITEM_PERMISSIONS','type':'Action','Title':'Own'," + list +
                ",'ListItemId':'2;4;5','ClearSubscopes':'true','CopyRoleAssignments':'false'}");
            var reset = FlowRun.Data<ResetItemPermissionsActionData>("{'ActionType':'RESET_ITEM_PERMISSIONS','type':'Action','Title':'Reset'," + list +
                ",'ListItemId':'2;{{Score}}'}");
            var run = FlowRun.Run(site, 1, own, reset);
            Assert.True(run.Succeeded, run.ToString());
            using (var ctx = new ClientContext(site))
            {
                var items = new[] { 2, 4, 5 }.Select(id => ctx.Web.Lists.GetByTitle("Tasks").GetItemById(id)).ToArray();
                foreach (var item in items) ctx.Load(item, i => i.HasUniqueRoleAssignments);
                ctx.ExecuteQuery();
                Assert.Equal(new[] { false, true, false }, items.Select(i => i.HasUniqueRoleAssignments));
            }
        }

        /// <summary>
        /// The id list 2; ends in the delimiter, and the empty last entry must not fail the run.
        /// </summary>
        [Fact]
        public void ResetItemPermissionsTakesAListOfIdsEndingInADelimiter()
        {
            var site = FlowRun.NewSite();
            string list = "'ListUrl':'" + FlowRun.TasksUrl(site) + "','ListUrlType':'CURRENTSITE'";
            var own = FlowRun.Data<BreakItemPermissionsActionData>("{'ActionType':'BREAK_ITEM_PERMISSIONS','type':'Action','Title':'Own'," + list +
                ",'ListItemId':'2','ClearSubscopes':'true','CopyRoleAssignments':'false'}");
            var reset = FlowRun.Data<ResetItemPermissionsActionData>("{'ActionType':'RESET_ITEM_PERMISSIONS','type':'Action','Title':'Reset'," + list +
                ",'ListItemId':'2;'}");
            var run = FlowRun.Run(site, 1, own, reset);
            Assert.True(run.Succeeded, run.ToString());
        }

        /// <summary>
        /// The step is rejected at run time: its status is EXECUTION_ERROR, and the log says the
        /// type is not supported.
        /// </summary>
        [Fact]
        public void SetPermissionLevelStopsAtTheConnectorCheck()
        {
            var site = FlowRun.NewSite();
            var level = FlowRun.Data<SetPermissionLevelActionData>("{'ActionType':'SET_PERMISSION_LEVEL','type':'Action','Title':'Level'," +
                "'UserOrGroup':'anna@contoso.com','PermissionLevel':'Lesen','SiteCollectionUrl':'" + site + "','RemoveExistingPermissions':'true'}");
            var run = FlowRun.Run(site, 1, level);
            Assert.False(run.Succeeded);
            Assert.Equal(LogType.EXECUTION_ERROR, run.StatusOf("Level"));
            Assert.Contains("of type SET_PERMISSION_LEVEL is not supported", run.ToString());
        }
    }
}
