using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;
using zenririx.Common.ServiceData.Diagnostics;
using zenririx.CSOM.ColumnDataRetrievers;
using zenririx.SPApps.Common.ServerActions;
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPApps.Common.ServerActions.Json;
using zenririx.SPApps.Common.ServerActions.Logger;
using zenririx.SPApps.Common.ServerActions.Models;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerExpressions.FieldsInfo;
using zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation;
using zenririx.SPNotifications.Common.Expressions.PlaceHolders;
using zenririx.Tests.CSOM;

namespace zenririx.Tests.Actions
{
    /// <summary>
    /// Runs a flow on one item of the Tasks list of a new test site through the project's own
    /// GenericActionsExecutor (the per-item run the batch loop calls), with the app context of the
    /// site; records each step's log entry (title, status, message) as the history logger gets it.
    /// </summary>
    internal sealed class FlowRun : GenericActionsExecutor, IActionHistoryLogger
    {
        public readonly List<ISingleActionExecutionLog> Steps = new List<ISingleActionExecutionLog>();
        public readonly string SiteUrl;

        FlowRun(List<BaseActionData> actions, string siteUrl, PlaceHoldersContextsProvider provider)
            : base(actions, null, provider, new ColumnDataRetriversProvider(), null)
        {
            SiteUrl = siteUrl;
        }

        /// <summary>
        /// An action's data from its JSON, as a flow stores it, read as the programs read it (ActionSerializer: the
        /// factory's class for its ActionType). A T derived from that class (a test's own client) is filled from the JSON.
        /// </summary>
        public static T Data<T>(string json) where T : BaseActionData
        {
            json = json.Replace('\'', '"');
            var data = ActionSerializer.Deserialize(json);
            if (data is T typed) return typed;
            Xunit.Assert.True(typeof(T).IsSubclassOf(data.GetType()), typeof(T) + " is not the factory's " + data.GetType());
            typed = Activator.CreateInstance<T>();
            JsonConvert.PopulateObject(json, typed);
            return typed;
        }

        /// <summary>A new test site (TestSite.Tasks); its url.</summary>
        public static string NewSite() => TestSite.Create(TestSite.Tasks);

        /// <summary>Server-relative url of the site's Tasks list, as the list actions' ListUrl.</summary>
        public static string TasksUrl(string siteUrl) => new Uri(siteUrl).AbsolutePath + "/Lists/Tasks";

        /// <summary>Runs the actions on item itemId of Tasks of the site; Succeeded tells the item's result.</summary>
        public static FlowRun Run(string url, int itemId, params BaseActionData[] actions)
        {
            using (var ctx = new ClientContext(url))
            {
                var list = ctx.Web.Lists.GetByTitle("Tasks");
                var item = list.GetItemById(itemId);
                ctx.Load(list, l => l.Id);
                ctx.Load(list.Fields);
                ctx.Load(item);
                ctx.ExecuteQuery();
                var fields = list.Fields.ToList();
                var provider = new NotificationsPlaceHoldersContextsProvider(
                    new FieldsPlaceHoldersFactory(fields.ToDictionary(f => f.InternalName, FieldsInfoProvider.CreateFromSPField)),
                    ExpressionAcceleratorType.zenririxTriggeredActions);
                var run = new FlowRun(actions.ToList(), url, provider)
                {
                    ExecutionContext = new ExecutionContext { ClientContext = ctx, AppPrincialContext = ctx, WebUrl = url }
                };
                var model = new EvaluatePlaceholderModel
                {
                    ListId = list.Id, Fields = fields, WebUrl = url,
                    PlaceHoldersProvider = provider, ColumnDataRetriversProvider = run.ColumnDataRetriversProvider
                };
                var telemetry = new System.IO.StringWriter();
                var listener = new System.Diagnostics.TextWriterTraceListener(telemetry);
                System.Diagnostics.Trace.Listeners.Add(listener);
                try
                {
                    run.Succeeded = run.ProceedItemActionsExecutionAsync(run.ActionsTree, item, model,
                        new ListItemValuesProvider(item), run, default).GetAwaiter().GetResult();
                }
                finally
                {
                    System.Diagnostics.Trace.Listeners.Remove(listener);
                }
                run.Telemetry = telemetry.ToString();
                return run;
            }
        }

        public bool Succeeded { get; private set; }

        /// <summary>What the run sent to telemetry (failures with their stack).</summary>
        public string Telemetry { get; private set; }

        /// <summary>The steps' log entries, one a line (for assertion messages).</summary>
        public override string ToString() => string.Join("\n", Steps.Select(st => st.Action + " " + st.Status + " " + st.Message)) + "\n" + Telemetry;

        public LogType StatusOf(string title) => Steps.Single(s => s.Action.StartsWith(title)).Status;

        /// <summary>The Tasks items of the site as stored after the run: id to title.</summary>
        public Dictionary<int, string> Items()
        {
            using (var ctx = new ClientContext(SiteUrl))
            {
                var items = ctx.Web.Lists.GetByTitle("Tasks").GetItems(new Microsoft.SharePoint.Client.CamlQuery { ViewXml = "<View Scope='RecursiveAll' />" });
                ctx.Load(items);
                ctx.ExecuteQuery();
                return items.ToList().ToDictionary(i => i.Id, i => (string)i["Title"]);
            }
        }

        // IActionHistoryLogger: the steps' log entries as they end.
        public ISingleActionExecutionLog StartExecution(string actionName) => new SingleActionExecutionLog(actionName);
        public void EndExecution(ISingleActionExecutionLog log) => Steps.Add(log);
        public void LogStarted() { }
        public void LogCompleted() { }
        public void LogFailed(Exception ex) { }
        public void LogFailed(string mainErrorMesssage, Exception ex) { }
        public void SetCurrentItem(ListItem item) { }
        public void Dispose() { }
    }
}
