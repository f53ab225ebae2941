/*
 * Changes Tasks item 1, then creates a change log through ChangeLogSynchronizer, then changes item
 * 2, and reads the list's changes from the log's token with ListDataProvider. Only item 2's update
 * may appear, which shows that AddChangeLog records the list's token as of the moment it runs. The
 * token read back through ChangeLogRepository after Save must equal the one returned.
 */
using System;
using System.Linq;
using Microsoft.SharePoint.Client;
using Xunit;
using zenririx.CSOM.DataProviders;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Calculating;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.Tests.CSOM;

namespace zenririx.Tests.ActionsJob
{
    /// <summary>
    /// Part 004's change log as InitTriggeredAction starts it (ChangeLogSynchronizer.AddChangeLog, internal, global
    /// namespace: reached by name), against the SharePoint and SQL Server stand-ins.
    /// </summary>
    public class ChangeLogTests
    {
        [Fact]
        public void NewChangeLogReadsOnlyTheChangesMadeAfterIt()
        {
            using (var ctx = new ClientContext(TestSite.Create(TestSite.Tasks)))
            using (var uow = new UnitOfWork())
            {
                var list = ctx.Web.Lists.GetByTitle("Tasks");
                var listId = list.EnsureProperty(l => l.Id);
                SetTitle(ctx, list, 1, "before");

                var synchronizerType = typeof(ListDataInfo).Assembly.GetType("ChangeLogSynchronizer");
                // The constructor is non-public, so it is found with the NonPublic | Instance
                // binding flags and is given the unit of work and the client context, in that
                // order.
                var synchronizer = Activator.CreateInstance(synchronizerType, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new object[] { uow, ctx }, null);
                var changeLog = (ChangeLog)synchronizerType.GetMethod("AddChangeLog").Invoke(synchronizer,
                    new object[] { new ListDataInfo { ListId = listId, TenantId = Guid.NewGuid(), ListUrl = "/Lists/Tasks" } });
                uow.Save();
                SetTitle(ctx, list, 2, "after");

                // ChangeQuery(false, false) starts with every object and change type off, so only
                // item updates are asked for.
                var changes = new ListDataProvider(ctx).GetChanges(listId, new ChangeQuery(false, false)
                    { Item = true, Update = true, ChangeTokenStart = new ChangeToken { StringValue = changeLog.LastChangeToken } });

                Assert.Equal(new[] { 2 }, changes.OfType<ChangeItem>().Select(c => c.ItemId).ToArray());
                Assert.Equal(changeLog.LastChangeToken, uow.ChangeLogRepository.GetByID(changeLog.Id).LastChangeToken);
            }
        }

        private static void SetTitle(ClientContext ctx, List list, int id, string title)
        {
            var item = list.GetItemById(id);
            item["Title"] = title;
            item.Update();
            ctx.ExecuteQuery();
        }
    }
}
