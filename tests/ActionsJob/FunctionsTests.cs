using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.SharePoint.Client;
using Xunit;
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPNotifications.ActionsWebJob;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;
using zenririx.Tests.CSOM;
using zenririx.Tests.Notifications;

namespace zenririx.Tests.ActionsJob
{
    /// <summary>
    /// Functions.Run picks up every pending action of the database, so it runs alone, after the tests that leave
    /// pending actions of their own.
    /// </summary>
    [CollectionDefinition("Functions.Run", DisableParallelization = true)]
    public class FunctionsRunCollection { }

    /// <summary>
    /// Part 004's Functions.Run, as 001's service calls it every two seconds: it takes the pending actions, claims
    /// them and runs each on a task of its own. Init actions subscribe their list's webhook, so the SharePoint
    /// stand-in's server and the notifications handler run (WebHookServers).
    /// </summary>
    [Collection("Functions.Run")]
    public class FunctionsTests : IClassFixture<WebHookServers>
    {
        private const string Projects = "5a1e6f8b-3c2d-4e5f-8a9b-0c1d2e3f4a51", Costs = "5a1e6f8b-3c2d-4e5f-8a9b-0c1d2e3f4a52";

        private static ActionStatus Status(int actionId)
        {
            using (var db = new NotificationsContext())
            {
                return (ActionStatus)db.Database.SqlQuery<int>("SELECT Status FROM Actions WHERE Id = @id", new SqlParameter("@id", actionId)).Single();
            }
        }

        [Fact]
        public void RunComputesAnAggregationIntoTheTargetListAndFailsAnActionWhoseListIsGone()
        {
            var url = TestSite.Create(@"{ 'Webs': [ { 'Title': 'Jobs', 'Lists': [
                { 'Title': 'Projects', 'Url': 'Lists/Projects', 'Id': '" + Projects + @"', 'Fields': [ { 'InternalName': 'Total', 'Type': 'Number' } ],
                  'Items': [ { 'Id': 1, 'Values': { 'Title': 'P1' } }, { 'Id': 2, 'Values': { 'Title': 'P2' } } ] },
                { 'Title': 'Costs', 'Url': 'Lists/Costs', 'Id': '" + Costs + @"', 'Fields': [ { 'InternalName': 'Amount', 'Type': 'Number' },
                    { 'InternalName': 'Project', 'Type': 'Lookup', 'LookupList': '" + Projects + @"' } ],
                  'Items': [ { 'Id': 1, 'Values': { 'Title': 'a', 'Amount': 2.5, 'Project': { 'LookupId': 1, 'LookupValue': 'P1' } } },
                             { 'Id': 2, 'Values': { 'Title': 'b', 'Amount': 4, 'Project': { 'LookupId': 1, 'LookupValue': 'P1' } } },
                             { 'Id': 3, 'Values': { 'Title': 'c', 'Amount': 10, 'Project': { 'LookupId': 2, 'LookupValue': 'P2' } } } ] } ] } ] }");
            Guid tenant = Guid.NewGuid(), orphanTenant = Guid.NewGuid();
            using (var db = new NotificationsContext())
            {
                // the pending actions other tests left: Run would take them too
                db.Actions.Where(a => a.Status != ActionStatus.Completed).ToList().ForEach(a => a.IsDeleted = true);
                db.SaveChanges();
            }
            int initId, orphanId;
            using (var uow = new UnitOfWork())
            {
                // An init of the sum of Amount per Project (function 1 as 011's migration seed numbers it), queued as
                // the notifications job queues it.
                int QueueInit(Guid tenantId, string sourceListUrl, Guid sourceListId)
                {
                    var aggregation = new Aggregation { TenantId = tenantId, WebUrl = url, SourceListUrl = sourceListUrl, SourceListId = sourceListId,
                        TargetListUrl = "Lists/Projects", TargetListId = new Guid(Projects), TargetColumnName = "Total", SourceColumnName = "Amount",
                        SourceColumnType = "Number", FunctionId = 1, SourceLookupColumnName = "Project", Relationship = RelationshipMode.SPLookup };
                    uow.AggregationRepository.Insert(aggregation);
                    uow.Save();
                    var init = uow.ActionsRepository.Add(tenantId, ActionType.InitAggregation, new[] { ActionIdentityProvider.GenerateLockId(tenantId, sourceListUrl) },
                        ActionIdentityProvider.GenerateHashForConfiguration(aggregation.Id, ActionType.InitAggregation));
                    uow.AggregationActionsRepository.Insert(new AggregationAction { Action = init, Aggregation = aggregation });
                    uow.Save();
                    return init.Id;
                }
                initId = QueueInit(tenant, "Lists/Costs", new Guid(Costs));
                // an init whose source list the site does not have
                orphanId = QueueInit(orphanTenant, "Lists/Gone", Guid.NewGuid());
            }

            var output = new StringWriter();
            // as the service's timer: a run every two seconds
            for (int i = 0; i < 45 && new[] { initId, orphanId }.Select(Status).Any(s => s == ActionStatus.NotStarted || s == ActionStatus.InProgress); i++)
            {
                Functions.Run(output);
                Thread.Sleep(2000);
            }

            Assert.True(new[] { ActionStatus.Completed, ActionStatus.Failed }.SequenceEqual(new[] { initId, orphanId }.Select(Status)), output.ToString());
            using (var db = new NotificationsContext())
            {
                Assert.NotEmpty(db.UserErrors.Where(e => e.TenantId == orphanTenant.ToString()).ToList());
            }
            using (var sp = new ClientContext(url))
            {
                var items = sp.Web.Lists.GetByTitle("Projects").GetItems(new Microsoft.SharePoint.Client.CamlQuery { ViewXml = "<View Scope='RecursiveAll' />" });
                sp.Load(items);
                sp.ExecuteQuery();
                Assert.Equal(new[] { "1:6.5", "2:10" }, items.Select(i => i.Id + ":" + Convert.ToString(i["Total"], System.Globalization.CultureInfo.InvariantCulture)));
            }
        }
    }
}
