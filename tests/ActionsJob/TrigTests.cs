using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using Xunit;
using zenririx.Common.ServiceData.Calculations;
using zenririx.Common.ServiceData.TriggeringActions.TriggeredActions;
using zenririx.SPNotifications.ActionsWebJob.Actions;
using zenririx.SPNotifications.ActionsWebJob.Actions.TriggeredActions;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;
using zenririx.Tests.Actions;
using zenririx.Tests.CSOM;
using zenririx.Tests.Notifications;

namespace zenririx.Tests.ActionsJob
{
    /// <summary>
    /// Part 004's triggered actions (their DoInternalWork, as BaseAction.Execute runs a queued action) on the SharePoint
    /// (HTTP face for the webhook the init registers) and SQL Server stand-ins: the init records each item's current
    /// version under the list's change log; a run after an item changed runs the configured flow on it.
    /// </summary>
    [Collection("WebHookServers")] // one WebHookServers at a time: they listen on fixed ports
    public class TrigTests : IClassFixture<WebHookServers>
    {
        /// <summary>A triggered action (on items modified) of the Tasks list of a new site, with a flow renaming item 2.</summary>
        private static TriggeredAction NewTriggeredAction(UnitOfWork uow, out string site)
        {
            site = FlowRun.NewSite();
            using (var ctx = new ClientContext(site))
            {
                var ta = new TriggeredAction { Title = "On change", TenantId = Guid.NewGuid(), WebUrl = site, TargetListUrl = FlowRun.TasksUrl(site),
                    TargetListId = ctx.Web.Lists.GetByTitle("Tasks").EnsureProperty(l => l.Id), Trigger = TriggerType.Modified,
                    ExecutingConfigurations = new List<TriggeredActionExecutingConfigurations> { new TriggeredActionExecutingConfigurations {
                        Title = "Rename", Order = 1, ActionTypeName = "UPDATE_LIST_ITEM", ActionConfigurationInfo = ("{'ActionType':'UPDATE_LIST_ITEM'," +
                        "'type':'Action','Title':'Rename','ListUrl':'" + FlowRun.TasksUrl(site) + "','ListUrlType':'CURRENTSITE','ContentTypeId':'0x01'," +
                        "'ListItemId':'2','UpdateBehavior':2,'FieldsData':{'Title':'After {{Title}}'}}").Replace('\'', '"') } } };
                uow.TriggeredActionsRepository.Insert(ta);
                uow.Save();
                return ta;
            }
        }

        /// <summary>Queues an action of the type for the triggered action as 008's TriggeredActionsMessageHandler does; runs its work
        /// (what BaseAction.Execute runs).</summary>
        private static void Run(BaseAction job, ActionType type, TriggeredAction ta, string hash)
        {
            using (var uow = new UnitOfWork())
            {
                var action = uow.ActionsRepository.Add(ta.TenantId, type, new[] { ActionIdentityProvider.GenerateLockId(ta.TenantId, ta.TargetListUrl) }, hash);
                uow.TriggeredActionActionsRepository.Insert(new TriggeredActionAction { Action = action, TriggeredActionId = ta.Id });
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

        [Fact]
        public void InitRecordsEachItemsVersionAndARunAfterAChangeRunsTheFlow()
        {
            TriggeredAction ta;
            string site;
            int changeLogId;
            using (var uow = new UnitOfWork())
            {
                ta = NewTriggeredAction(uow, out site);
            }

            Run(new InitTriggeredAction(), ActionType.InitTriggeredAction, ta, ActionIdentityProvider.GenerateHashForConfiguration(ta.Id, ActionType.InitTriggeredAction));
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

            using (var ctx = new ClientContext(site))
            {
                var item = ctx.Web.Lists.GetByTitle("Tasks").GetItemById(1);
                item["Status"] = "Closed";
                item.Update();
                ctx.ExecuteQuery();
            }

            Run(new RunTriggeredAction(), ActionType.RunTriggeredAction, ta, ActionIdentityProvider.GenerateHashForRunTA(ta.TargetListId, ta.WebUrl));
            using (var ctx = new ClientContext(site))
            {
                var renamed = ctx.Web.Lists.GetByTitle("Tasks").GetItemById(2);
                ctx.Load(renamed);
                ctx.ExecuteQuery();
                Assert.Equal("After A", renamed["Title"]);
            }

            // the changed item's recorded version moved to the one that triggered the run (2.0)
            using (var uow = new UnitOfWork())
            {
                Assert.Equal(1024, uow.ListItemVersionValuesRepository.GetByChangeLogAndItemIds(changeLogId, new List<int> { 1 }).Single().VersionId);
            }
        }
    }
}
