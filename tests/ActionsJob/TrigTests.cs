using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using Xunit;
using zenririx.Common.ServiceData.Calculations;
using zenririx.Common.ServiceData.TriggeringActions.TriggeredActions;
using zenririx.SPNotifications.ActionsWebJob.Actions;
using zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations;
using zenririx.SPNotifications.ActionsWebJob.Actions.TriggeredActions;
using zenririx.SPNotifications.Common.Managers;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;
using zenririx.Tests.Actions;
using zenririx.Tests.CSOM;
using zenririx.Tests.Notifications;

namespace zenririx.Tests.ActionsJob
{
    /// <summary>
    /// Part 004's triggered actions (their DoInternalWork, as BaseAction.Execute runs a queued action) on the SharePoint
    /// (HTTP face for the webhook the init registers) and SQL Server stand-ins: the init records each item's current
    /// version under the list's change log; a run after items changed runs the flows of the triggers that fired.
    /// </summary>
    [Collection("WebHookServers")] // one WebHookServers at a time: they listen on fixed ports
    public class TrigTests : IClassFixture<WebHookServers>
    {
        /// <summary>A triggered action on the Tasks list of the site whose flow is the one action (JSON, ' for ").</summary>
        private static TriggeredAction NewTriggeredAction(string site, TriggerType trigger, string action)
        {
            using (var uow = new UnitOfWork())
            using (var ctx = new ClientContext(site))
            {
                var ta = new TriggeredAction { Title = "On " + trigger, TenantId = Guid.NewGuid(), WebUrl = site, TargetListUrl = FlowRun.TasksUrl(site),
                    TargetListId = ctx.Web.Lists.GetByTitle("Tasks").EnsureProperty(l => l.Id), Trigger = trigger,
                    ExecutingConfigurations = new List<TriggeredActionExecutingConfigurations> { new TriggeredActionExecutingConfigurations {
                        Title = "Flow", Order = 1, ActionTypeName = (string)Newtonsoft.Json.Linq.JObject.Parse(action)["ActionType"],
                        ActionConfigurationInfo = action.Replace('\'', '"') } } };
                uow.TriggeredActionsRepository.Insert(ta);
                uow.Save();
                return ta;
            }
        }

        /// <summary>Queues an action of the type on the list's lock, linked to its configuration (as 008's message handlers
        /// do); runs its work (what BaseAction.Execute runs).</summary>
        private static void Run(BaseAction job, ActionType type, Guid tenant, string listUrl, string hash, Action<UnitOfWork, SPNotifications.DataAccess.Entities.Action> link)
        {
            using (var uow = new UnitOfWork())
            {
                var action = uow.ActionsRepository.Add(tenant, type, new[] { ActionIdentityProvider.GenerateLockId(tenant, listUrl) }, hash);
                link(uow, action);
                uow.Save();
                try
                {
                    job.DoInternalWork(uow, uow.ActionsRepository.GetActionForExecution(action.Id), false);
                }
                finally
                {
                    // done, as Execute leaves it (Functions.Run of other tests would take a waiting action)
                    using (var done = new UnitOfWork())
                    {
                        done.ActionsRepository.MakeCompleted(done.ActionsRepository.GetByID(action.Id));
                        done.Save();
                    }
                }
            }
        }

        private static void Run(BaseAction job, ActionType type, TriggeredAction ta) => Run(job, type, ta.TenantId, ta.TargetListUrl,
            type == ActionType.RunTriggeredAction ? ActionIdentityProvider.GenerateHashForRunTA(ta.TargetListId, ta.WebUrl) : ActionIdentityProvider.GenerateHashForConfiguration(ta.Id, type),
            (uow, action) => uow.TriggeredActionActionsRepository.Insert(new TriggeredActionAction { Action = action, TriggeredActionId = ta.Id }));

        private static List<string> Titles(string site, string list, Action<ClientContext, List> change = null)
        {
            using (var ctx = new ClientContext(site))
            {
                change?.Invoke(ctx, ctx.Web.Lists.GetByTitle(list));
                var items = ctx.Web.Lists.GetByTitle(list).GetItems(new Microsoft.SharePoint.Client.CamlQuery { ViewXml = "<View Scope='RecursiveAll' />" });
                ctx.Load(items);
                ctx.ExecuteQuery();
                return items.Select(i => (string)i["Title"]).ToList();
            }
        }

        private static void Edit(ClientContext ctx, List tasks)
        {
            var item = tasks.GetItemById(1);
            item["Status"] = "Closed";
            item.Update();
            ctx.ExecuteQuery();
        }

        /// <summary>ItemUpdated: the flow (a system update of the changed item) runs once per user edit; its own update, a
        /// change at the same version, does not run it again.</summary>
        [Fact]
        public void InitRecordsEachItemsVersionAndAnUpdateFlowRunsOncePerUserEdit()
        {
            var site = FlowRun.NewSite();
            var ta = NewTriggeredAction(site, TriggerType.ItemUpdated, "{'ActionType':'UPDATE_LIST_ITEM','type':'Action','Title':'Rename','ListUrl':'" +
                FlowRun.TasksUrl(site) + "','ListUrlType':'CURRENTSITE','ContentTypeId':'0x01','ListItemId':'1','UpdateBehavior':1,'FieldsData':{'Title':'After {{Title}}'}}");

            Run(new InitTriggeredAction(), ActionType.InitTriggeredAction, ta);
            int changeLogId;
            using (var uow = new UnitOfWork())
            {
                var stored = uow.TriggeredActionsRepository.GetByID(ta.Id);
                Assert.True(InfoModel.FromJson(stored.Info).InitializationCompleted, stored.Info);
                changeLogId = stored.ChangeLogId.Value;
                var versions = uow.ListItemVersionValuesRepository.GetByChangeLogAndItemIds(changeLogId, new List<int> { 1, 2, 3, 4, 5 });
                // the items, also those in folder Sub (3), not the folder
                Assert.Equal(new[] { "1:1.0:512", "2:1.0:512", "4:1.0:512", "5:1.0:512" },
                    versions.OrderBy(v => v.ItemId).Select(v => v.ItemId + ":" + v.VersionValue + ":" + v.VersionId));
            }

            Titles(site, "Tasks", Edit);
            Run(new RunTriggeredAction(), ActionType.RunTriggeredAction, ta);
            Assert.Equal("After A", Titles(site, "Tasks")[0]);
            // the changed item's recorded version moved to the one that triggered the run (2.0)
            using (var uow = new UnitOfWork())
            {
                Assert.Equal(1024, uow.ListItemVersionValuesRepository.GetByChangeLogAndItemIds(changeLogId, new List<int> { 1 }).Single().VersionId);
            }

            // the flow's own update (still 2.0), then a user edit (3.0)
            Run(new RunTriggeredAction(), ActionType.RunTriggeredAction, ta);
            Assert.Equal("After A", Titles(site, "Tasks")[0]);
            Titles(site, "Tasks", Edit);
            Run(new RunTriggeredAction(), ActionType.RunTriggeredAction, ta);
            Assert.Equal("After After A", Titles(site, "Tasks")[0]);
        }

        /// <summary>ItemAdded: one run over two new items runs the flow once for each.</summary>
        [Fact]
        public void AnAddedFlowRunsOnceForEachNewItem()
        {
            var site = FlowRun.NewSite();
            var ta = NewTriggeredAction(site, TriggerType.ItemAdded, "{'ActionType':'ADD_LIST_ITEM','type':'Action','Title':'Log','ListUrl':'" +
                new Uri(site).AbsolutePath + "/Lists/Cities','ListUrlType':'CURRENTSITE','ContentTypeId':'0x01','FieldsData':{'Title':'added {{Title}}'}}");
            Run(new InitTriggeredAction(), ActionType.InitTriggeredAction, ta);

            Titles(site, "Tasks", (ctx, tasks) =>
            {
                foreach (var title in new[] { "X", "Y" })
                {
                    var item = tasks.AddItem(new ListItemCreationInformation());
                    item["Title"] = title;
                    item.Update();
                }
                ctx.ExecuteQuery();
            });
            Run(new RunTriggeredAction(), ActionType.RunTriggeredAction, ta);
            Run(new RunTriggeredAction(), ActionType.RunTriggeredAction, ta);

            Assert.Equal(new[] { "Oslo", "Bergen", "added X", "added Y" }, Titles(site, "Cities"));
        }

        /// <summary>ItemUpdated on an item in folder Sub: the run reads the items of subfolders too.</summary>
        [Fact]
        public void AnUpdateFlowRunsForAnItemInAFolder()
        {
            var site = FlowRun.NewSite();
            var ta = NewTriggeredAction(site, TriggerType.ItemUpdated, "{'ActionType':'ADD_LIST_ITEM','type':'Action','Title':'Log','ListUrl':'" +
                new Uri(site).AbsolutePath + "/Lists/Cities','ListUrlType':'CURRENTSITE','ContentTypeId':'0x01','FieldsData':{'Title':'changed {{Title}}'}}");
            Run(new InitTriggeredAction(), ActionType.InitTriggeredAction, ta);

            Titles(site, "Tasks", (ctx, tasks) =>
            {
                var item = tasks.GetItemById(4);
                item["Status"] = "Closed";
                item.Update();
                ctx.ExecuteQuery();
            });
            Run(new RunTriggeredAction(), ActionType.RunTriggeredAction, ta);

            Assert.Equal(new[] { "Oslo", "Bergen", "changed C" }, Titles(site, "Cities"));
        }

        /// <summary>An aggregation's and a triggered action's inits on one list (same lock, same client state, change logs of
        /// their own) share one subscription; the triggered action's delete leaves it to the aggregation, whose delete
        /// removes it.</summary>
        [Fact]
        public void InitsShareOneSubscriptionPerClientStateAndTheLastDeleteRemovesIt()
        {
            var site = TestSite.Create(@"{ 'Webs': [ { 'Title': 'Hooks', 'Lists': [
                { 'Title': 'Cities', 'Url': 'Lists/Cities', 'Id': '6c0b5a0e-5f0e-4b8a-9d36-2f1a4c5e7d01', 'Fields': [ { 'InternalName': 'Total', 'Type': 'Number' } ],
                  'Items': [ { 'Id': 1, 'Values': { 'Title': 'Oslo' } } ] },
                { 'Title': 'Tasks', 'Url': 'Lists/Tasks', 'Fields': [ { 'InternalName': 'Score', 'Type': 'Number' },
                    { 'InternalName': 'City', 'Type': 'Lookup', 'LookupList': '6c0b5a0e-5f0e-4b8a-9d36-2f1a4c5e7d01' } ],
                  'Items': [ { 'Id': 1, 'Values': { 'Title': 'A', 'Score': 5, 'City': { 'LookupId': 1, 'LookupValue': 'Oslo' } } } ] } ] } ] }");
            var ta = NewTriggeredAction(site, TriggerType.ItemAdded, "{'ActionType':'ADD_LIST_ITEM','type':'Action','Title':'Log'}");
            var aggregation = new Aggregation { TenantId = ta.TenantId, WebUrl = site, SourceListUrl = ta.TargetListUrl, SourceListId = ta.TargetListId,
                TargetListUrl = "Lists/Cities", TargetListId = new Guid("6c0b5a0e-5f0e-4b8a-9d36-2f1a4c5e7d01"), TargetColumnName = "Total",
                SourceColumnName = "Score", SourceColumnType = "Number", FunctionId = 1, SourceLookupColumnName = "City", Relationship = RelationshipMode.SPLookup };
            using (var uow = new UnitOfWork())
            {
                uow.AggregationRepository.Insert(aggregation);
                uow.Save();
            }
            void RunAggregation(BaseAction job, ActionType type) => Run(job, type, aggregation.TenantId, aggregation.SourceListUrl,
                ActionIdentityProvider.GenerateHashForConfiguration(aggregation.Id, type),
                (uow, action) => uow.AggregationActionsRepository.Insert(new AggregationAction { Action = action, AggregationId = aggregation.Id }));
            List<string> ClientStates()
            {
                using (var ctx = new ClientContext(site))
                {
                    return new WebHookManager(ctx).GetListWebHooksAsync(ta.TargetListId.ToString()).Result.Value.Select(w => w.ClientState).ToList();
                }
            }

            RunAggregation(new InitAggregationAction(), ActionType.InitAggregation);
            Run(new InitTriggeredAction(), ActionType.InitTriggeredAction, ta);
            var clientState = Assert.Single(ClientStates());
            using (var uow = new UnitOfWork())
            {
                Assert.Equal(new[] { aggregation.Id, ta.Id }.OrderBy(i => i), uow.WebHookActionDefinitionRepository.GetByClientStateKey(clientState).Select(d => d.SourceId).OrderBy(i => i));
            }

            Run(new DeleteTriggeredAction(), ActionType.DeleteTriggeredAction, ta);
            Assert.Equal(new[] { clientState }, ClientStates());
            RunAggregation(new DeleteAggregationAction(), ActionType.DeleteAggregation);
            Assert.Empty(ClientStates());
        }
    }
}
