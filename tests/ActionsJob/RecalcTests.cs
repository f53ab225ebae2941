/*
 * Runs metadata inheritance and calculated expressions over sites built from JSON. The metadata
 * recalculation tests set up the state themselves, with change logs made by Track and stored
 * ListValue and LookupListValue rows, then edit SharePoint and call DoInternalWork through Run.
 * The other tests store a rule or expression and let JobRun.Run perform its actions. Results are
 * read back from the target list as 'id:value' strings in list order, and each test uses its own
 * tenant id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using Xunit;
using zenririx.Common.ServiceData.Calculations;
using zenririx.CSOM.DataProviders;
using zenririx.SPNotifications.ActionsWebJob.Actions;
using zenririx.SPNotifications.ActionsWebJob.Actions.Metadata;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression;
using zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.Tests.CSOM;
using zenririx.Tests.Notifications;
using Action = zenririx.SPNotifications.DataAccess.Entities.Action;

namespace zenririx.Tests.ActionsJob
{
    /// <summary>
    /// Part 004's recalculation actions (RecalculateBaseAction.DoInternalWork, what BaseAction.Execute runs), on the
    /// SharePoint and SQL Server stand-ins, in the state an init leaves: change logs at the lists' current tokens,
    /// their column references at the same time, the target items' lookups stored. An item then changes in
    /// SharePoint; the action reads the change log and writes the recomputed value to the target items. The
    /// calculated expressions' test runs their init and recalculation as the ActionsWebJob runs them (JobRun).
    /// </summary>
    [Collection("WebHookServers")] // the expressions' init subscribes its list's webhook
    public class RecalcTests : IClassFixture<WebHookServers>
    {
        /// <summary>
        /// Parents P1 and P2 have the Codes A and K. Children 10 and 11 look up P1 and child 12
        /// looks up P2, so each child starts with its parent's Code.
        /// </summary>
        private const string Lists = @"{ 'Webs': [ { 'Title': 'Recalc', 'Lists': [
            { 'Title': 'Parents', 'Url': 'Lists/Parents', 'Id': '5a1e0c2d-1111-4b8a-9d36-2f1a4c5e7d01', 'Fields': [ { 'InternalName': 'Code' } ],
              'Items': [ { 'Id': 1, 'Values': { 'Title': 'P1', 'Code': 'A' } }, { 'Id': 2, 'Values': { 'Title': 'P2', 'Code': 'K' } } ] },
            { 'Title': 'Children', 'Url': 'Lists/Children', 'Id': '5a1e0c2d-2222-4b8a-9d36-2f1a4c5e7d01', 'Fields': [ { 'InternalName': 'Code' },
                { 'InternalName': 'Parent', 'Type': 'Lookup', 'LookupList': '5a1e0c2d-1111-4b8a-9d36-2f1a4c5e7d01' }, { 'InternalName': 'Label' } ],
              'Items': [ { 'Id': 10, 'Values': { 'Title': 'C10', 'Code': 'A', 'Parent': { 'LookupId': 1, 'LookupValue': 'P1' } } },
                         { 'Id': 11, 'Values': { 'Title': 'C11', 'Code': 'A', 'Parent': { 'LookupId': 1, 'LookupValue': 'P1' } } },
                         { 'Id': 12, 'Values': { 'Title': 'C12', 'Code': 'K', 'Parent': { 'LookupId': 2, 'LookupValue': 'P2' } } } ] } ] } ] }";

        /// <summary>
        /// These must match the 'Id' values in Lists. Track also compares against Parents to choose
        /// the list URL.
        /// </summary>
        private static readonly Guid Parents = new Guid("5a1e0c2d-1111-4b8a-9d36-2f1a4c5e7d01"), Children = new Guid("5a1e0c2d-2222-4b8a-9d36-2f1a4c5e7d01");

        /// <summary>A change log of the list at its current token, tracking one column, and a reference to it at that time.</summary>
        private static ChangeLogColumnReference Track(UnitOfWork uow, ClientContext ctx, Guid tenant, Guid listId, string field, string type)
        {
            // The token is read from SharePoint now, so only changes made after Track appear in
            // the log. Any list other than Parents gets '/Lists/Children' as its URL.
            var column = new ChangeLogColumn { FieldName = field, FieldType = type };
            var changeLog = new ChangeLog { TenantId = tenant, ListId = listId, ListUrl = "/Lists/" + (listId == Parents ? "Parents" : "Children"),
                LastChangeToken = new ListDataProvider(ctx).GetCurrentChangeToken(listId).StringValue, Columns = new List<ChangeLogColumn> { column } };
            // The log is only added to the unit of work here; the caller's Save writes it together
            // with the rule that refers to it.
            uow.ChangeLogRepository.Add(changeLog);
            var reference = new ChangeLogColumnReference { ChangeLogColumn = column };
            reference.SetLastExecutedTimeFromChangeLog(changeLog);
            return reference;
        }

        private static void Set(ClientContext ctx, Guid listId, int id, string field, object value)
        {
            // Writes one field of one item and sends it at once, so the edit is in SharePoint
            // before the caller goes on.
            var item = ctx.Web.Lists.GetById(listId).GetItemById(id);
            item[field] = value;
            item.Update();
            ctx.ExecuteQuery();
        }

        /// <summary>The action's work as BaseTransactionalAction.Execute runs it, then completed (so Functions.Run never takes it).</summary>
        private static void Run(BaseAction recalculation, UnitOfWork uow, Action action)
        {
            try
            {
                // If the work throws, the finally block still marks the action completed and
                // saves, and the exception then propagates and fails the test.
                recalculation.DoInternalWork(uow, action, false);
            }
            finally
            {
                uow.ActionsRepository.MakeCompleted(action);
                uow.Save();
            }
        }

        private static string[] Read(string url, string field)
        {
            using (var ctx = new ClientContext(url))
            {
                // Reads every Children item, including any inside folders, as 'id:value'; a
                // missing value concatenates as empty.
                var items = ctx.Web.Lists.GetById(Children).GetItems(new Microsoft.SharePoint.Client.CamlQuery { ViewXml = "<View Scope='RecursiveAll' />" });
                ctx.Load(items);
                ctx.ExecuteQuery();
                return items.Select(i => i.Id + ":" + i[field]).ToArray();
            }
        }

        /// <summary>
        /// Children 10 and 11 inherit Parents' Code through their Parent lookup (stored as the init stores it). With
        /// changeSource, Parents item 2 is deleted too: its stored value goes, Children's item 2 row (another change log) stays.
        /// </summary>
        private static void RunMetadata(bool changeSource, BaseRecalculateMetadataAction recalculation, params string[] expected)
        {
            var url = TestSite.Create(Lists);
            using (var ctx = new ClientContext(url))
            using (var uow = new UnitOfWork())
            {
                var tenant = Guid.NewGuid();
                // The source tracks Parents' Code as text. The target tracks Children's Parent
                // lookup, the column whose change relinks a child.
                var source = Track(uow, ctx, tenant, Parents, "Code", "Text");
                var target = Track(uow, ctx, tenant, Children, "Parent", "Lookup");
                // One RecalculateMetadataSource action serves both tests. Which recalculation runs
                // is set by the recalculation argument, not by this action type.
                var action = uow.ActionsRepository.Add(tenant, ActionType.RecalculateMetadataSource, new[] { "md-" + tenant }, "md-" + tenant);
                uow.MetadataActionsRepository.Insert(new MetadataInheritanceAction { Action = action, MetadataInheritance = new MetadataInheritance
                {
                    TenantId = tenant, WebUrl = url, Info = "{}", Relationship = RelationshipMode.One, SourceListId = Parents, SourceListUrl = "/Lists/Parents",
                    SourceColumnName = "Code", SourceColumnType = "Text", TargetListId = Children, TargetListUrl = "/Lists/Children",
                    TargetColumnName = "Code", TargetLookupColumnName = "Parent", SourceChangeLogColumnRef = source, TargetChangeLogColumnRef = target
                } });
                // These are the stored values an init would leave: Parents items 1 and 2 under the
                // source log with A and K, and one row for item 2 under the target log, which the
                // final check expects to survive.
                uow.ListValuesRepository.AddOrUpdate(new[] { new ListValue { ItemId = 1, ChangeLogId = source.GetChangeLogId(), FieldName = "Code", RawValue = "A" },
                    new ListValue { ItemId = 2, ChangeLogId = source.GetChangeLogId(), FieldName = "Code", RawValue = "K" },
                    new ListValue { ItemId = 2, ChangeLogId = target.GetChangeLogId(), FieldName = "Code", RawValue = "x" } });
                // Each child's stored lookup: 10 and 11 point at parent 1 and 12 at parent 2,
                // matching the JSON.
                uow.LookupListValuesRepository.AddOrUpdate(new[] { 10, 11, 12 }.Select(id => new LookupListValue
                    { ItemId = id, ChangeLogId = target.GetChangeLogId(), FieldName = "Parent", ParentId = id == 12 ? 2 : 1, RawValue = id == 12 ? "2" : "1" }));
                uow.Save();

                // In the source case, P1's Code becomes B and P2 is deleted. In the target case,
                // child 12 is relinked to P1.
                if (changeSource) Set(ctx, Parents, 1, "Code", "B");
                else Set(ctx, Children, 12, "Parent", new FieldLookupValue { LookupId = 1 });
                // DeleteObject only queues the delete; the ExecuteQuery below sends it.
                if (changeSource) ctx.Web.Lists.GetById(Parents).GetItemById(2).DeleteObject();
                ctx.ExecuteQuery();

                Run(recalculation, uow, action);
                // Reads item 2's stored values under both logs. Deleting P2 removes its K from the
                // source log's rows, while the target log's x is left.
                var left = uow.ListValuesRepository.GetValues(new List<int> { 2 }, source.GetChangeLogId()).Concat(uow.ListValuesRepository.GetValues(new List<int> { 2 }, target.GetChangeLogId()));
                Assert.Equal(changeSource ? new[] { "x" } : new[] { "K", "x" }, left.Select(v => v.RawValue));
            }

            // The read runs after the using block and opens its own context.
            Assert.Equal(expected, Read(url, "Code"));
        }

        [Fact]
        public void RecalculateMetadataSourceWritesTheChangedSourceValueToItsLinkedTargetItems()
        {
            // 10 and 11 follow P1's new B, while 12 still shows K.
            RunMetadata(true, new RecalculateMetadataSourceAction(), "10:B", "11:B", "12:K");
        }

        [Fact]
        public void RecalculateMetadataTargetWritesTheNewParentsValueToARelinkedTargetItem()
        {
            // Only the relinked 12 changes, from K to P1's A; 10 and 11 keep A.
            RunMetadata(false, new RecalculateMetadataTargetAction(), "10:A", "11:A", "12:A");
        }

        /// <summary>The init of a rule, run as the ActionsWebJob runs it: each child takes the Code of the Parents item its
        /// lookup points at (Parents' item 1 changed to B before).</summary>
        [Fact]
        public void InitMetadataWritesEachLinkedParentsValueToItsTargetItems()
        {
            var url = TestSite.Create(Lists);
            using (var ctx = new ClientContext(url))
            {
                // The edit comes before the rule exists, so the init has to read the current
                // Parents values rather than wait for a change.
                Set(ctx, Parents, 1, "Code", "B");
            }
            var rule = new MetadataInheritance
            {
                TenantId = Guid.NewGuid(), WebUrl = url, Info = "{}", Relationship = RelationshipMode.One, SourceListId = Parents, SourceListUrl = "/Lists/Parents",
                SourceColumnName = "Code", SourceColumnType = "Text", TargetListId = Children, TargetListUrl = "/Lists/Children",
                TargetColumnName = "Code", TargetLookupColumnName = "Parent"
            };
            using (var uow = new UnitOfWork())
            {
                uow.MetadataInheritanceRepository.Insert(rule);
                uow.Save();
            }

            // Unlike the aggregation and expression runs, this call passes the source list URL as
            // an extra last argument to JobRun.Run.
            Assert.Equal(ActionStatus.Completed, JobRun.Run(ActionType.InitMetadata, rule.TenantId, rule.TargetListUrl, rule.Id,
                (uow, action) => uow.MetadataActionsRepository.Insert(new MetadataInheritanceAction { Action = action, MetadataInheritanceId = rule.Id }),
                rule.SourceListUrl));
            // 10 and 11 take P1's B, and 12 keeps P2's K.
            Assert.Equal(new[] { "10:B", "11:B", "12:K" }, Read(url, "Code"));
        }

        /// <summary>
        /// Total = Price * Quantity and Label = "Order " + Title + " x" + Quantity on Orders, each action run as the
        /// ActionsWebJob runs it: the init writes every order; after an order changed and one was added in SharePoint,
        /// the recalculation that the list's webhook queues writes those two.
        /// </summary>
        [Fact]
        public void CalculatedExpressionsInitialiseAndFollowChangedAndAddedItems()
        {
            const string orders = "5a1e0c2d-3333-4b8a-9d36-2f1a4c5e7d01";
            var url = TestSite.Create(@"{ 'Webs': [ { 'Title': 'Orders', 'Lists': [ { 'Title': 'Orders', 'Url': 'Lists/Orders', 'Id': '" + orders + @"',
                'Fields': [ { 'InternalName': 'Price', 'Type': 'Number' }, { 'InternalName': 'Quantity', 'Type': 'Number' },
                            { 'InternalName': 'Total', 'Type': 'Number' }, { 'InternalName': 'Label' } ],
                'Items': [ { 'Id': 1, 'Values': { 'Title': 'A1', 'Price': 2.5, 'Quantity': 4 } }, { 'Id': 2, 'Values': { 'Title': 'B2', 'Price': 10, 'Quantity': 3 } } ] } ] } ] }");
            var tenant = Guid.NewGuid();
            // Both expressions target the same list: a number formula into Total and a text with
            // column placeholders into Label. ExpressionModel serialises each one to JSON for the
            // Expression column.
            var expressions = new[] { ("={{[[Price]]}} * {{[[Quantity]]}}", "Total", "Number"), ("Order {{[[Title]]}} x{{[[Quantity]]}}", "Label", "Text") }
                .Select(e => new CalculatedExpression { TenantId = tenant, WebUrl = url, Info = "{}", Expression = new ExpressionModel(e.Item1).ConvertToJson(),
                    TargetListId = new Guid(orders), TargetListUrl = "Lists/Orders", TargetColumnName = e.Item2, TargetColumnType = e.Item3 }).ToList();
            using (var uow = new UnitOfWork())
            {
                expressions.ForEach(uow.CalculatedExpressionRepository.Insert);
                uow.Save();
            }
            // Runs the action type once per expression, asserting Completed each time. It then
            // returns each order as 'id:Total|Label', with Total formatted in the invariant
            // culture.
            string[] RunAll(ActionType type)
            {
                Assert.All(expressions, e => Assert.Equal(ActionStatus.Completed, JobRun.Run(type, tenant, e.TargetListUrl, e.Id,
                    (uow, action) => uow.CalculatedExpressionActionRepository.Insert(new CalculatedExpressionAction { Action = action, CalculatedExpressionId = e.Id }))));
                using (var ctx = new ClientContext(url))
                {
                    var items = ctx.Web.Lists.GetById(new Guid(orders)).GetItems(new Microsoft.SharePoint.Client.CamlQuery { ViewXml = "<View Scope='RecursiveAll' />" });
                    ctx.Load(items);
                    ctx.ExecuteQuery();
                    return items.Select(i => i.Id + ":" + Convert.ToString(i["Total"], System.Globalization.CultureInfo.InvariantCulture) + "|" + i["Label"]).ToArray();
                }
            }

            // Init gives 2.5 * 4 = 10 with 'Order A1 x4', and 10 * 3 = 30 with 'Order B2 x3'.
            Assert.Equal(new[] { "1:10|Order A1 x4", "2:30|Order B2 x3" }, RunAll(ActionType.InitCalculatedExpression));
            using (var ctx = new ClientContext(url))
            {
                // Order 2's Quantity goes to 5 and order 3 is added. The recalculation then gives
                // 10 * 5 = 50 and 1.5 * 2 = 3, while order 1 stays at 10.
                Set(ctx, new Guid(orders), 2, "Quantity", 5);
                var added = ctx.Web.Lists.GetById(new Guid(orders)).AddItem(new ListItemCreationInformation());
                added["Title"] = "C3";
                added["Price"] = 1.5;
                added["Quantity"] = 2;
                added.Update();
                ctx.ExecuteQuery();
            }
            Assert.Equal(new[] { "1:10|Order A1 x4", "2:50|Order B2 x5", "3:3|Order C3 x2" }, RunAll(ActionType.RecalculateCalculatedExpression));
        }

        /// <summary>
        /// Tasks item 1 looks up Cities item 1 through its City column, and the expressions write
        /// into Tasks' Label.
        /// </summary>
        private const string Tasks = @"{ 'Webs': [ { 'Title': 'Tasks', 'Lists': [
            { 'Title': 'Cities', 'Url': 'Lists/Cities', 'Id': '5a1e0c2d-4444-4b8a-9d36-2f1a4c5e7d01', 'Items': [ { 'Id': 1, 'Values': { 'Title': 'Oslo' } } ] },
            { 'Title': 'Tasks', 'Url': 'Lists/Tasks', 'Id': '5a1e0c2d-5555-4b8a-9d36-2f1a4c5e7d01', 'Fields': [ { 'InternalName': 'Label' },
                { 'InternalName': 'City', 'Type': 'Lookup', 'LookupList': '5a1e0c2d-4444-4b8a-9d36-2f1a4c5e7d01' } ],
              'Items': [ { 'Id': 1, 'Values': { 'Title': 'T1', 'City': { 'LookupId': 1, 'LookupValue': 'Oslo' } } } ] } ] } ] }";

        /// <summary>An expression into Tasks' Label, stored, and one of its actions run as the ActionsWebJob runs it.</summary>
        private static ActionStatus RunExpression(CalculatedExpression expression, ActionType type)
        {
            // The expression is inserted only while its Id is 0. This lets the delete test call
            // again with the expression its init already stored, so both actions point at the same
            // row.
            if (expression.Id == 0)
            {
                using (var uow = new UnitOfWork())
                {
                    uow.CalculatedExpressionRepository.Insert(expression);
                    uow.Save();
                }
            }
            return JobRun.Run(type, expression.TenantId, expression.TargetListUrl, expression.Id,
                (uow, action) => uow.CalculatedExpressionActionRepository.Insert(new CalculatedExpressionAction { Action = action, CalculatedExpressionId = expression.Id }));
        }

        /// <summary>
        /// Every call gets a new tenant id, and the target is always Tasks' Label as Text; only the
        /// expression text varies.
        /// </summary>
        private static CalculatedExpression TaskExpression(string url, string expression) => new CalculatedExpression { TenantId = Guid.NewGuid(), WebUrl = url, Info = "{}",
            Expression = new ExpressionModel(expression).ConvertToJson(), TargetListId = new Guid("5a1e0c2d-5555-4b8a-9d36-2f1a4c5e7d01"), TargetListUrl = "Lists/Tasks",
            TargetColumnName = "Label", TargetColumnType = "Text" };

        /// <summary>
        /// A Lookup column among the sources is described as a lookup (its placeholder needs it). Its value reads as
        /// LookupFieldAccessor's hidden format string, which stays hidden.
        /// </summary>
        [Fact]
        public void CalculatedExpressionOverALookupColumnInitialises()
        {
            var url = TestSite.Create(Tasks);
            // The expression mixes a plain Title placeholder with the City lookup, joined by ' in
            // '.
            Assert.Equal(ActionStatus.Completed, RunExpression(TaskExpression(url, "{{[[Title]]}} in {{[[City]]}}"), ActionType.InitCalculatedExpression));
            using (var ctx = new ClientContext(url))
            {
                var item = ctx.Web.Lists.GetByTitle("Tasks").GetItemById(1);
                ctx.Load(item);
                ctx.ExecuteQuery();
                Assert.Equal("T1 in lh(512884355)", item["Label"]);
            }
        }

        /// <summary>The delete of an initialised expression: its row and the webhook definitions its init stored go.</summary>
        [Fact]
        public void DeleteRemovesTheCalculatedExpressionAndItsWebhookDefinitions()
        {
            var expression = TaskExpression(TestSite.Create(Tasks), "Task {{[[Title]]}}");
            // Count opens its own context on each call, so each count sees what the actions had
            // saved up to that moment.
            int Count(Func<NotificationsContext, IQueryable<object>> rows) { using (var db = new NotificationsContext()) return rows(db).Count(); }
            // Selects the webhook definitions stored for this expression under
            // ActionType.Expression.
            IQueryable<object> Definitions(NotificationsContext db) => db.WebHookActionDefinitions.Where(d => d.SourceId == expression.Id && d.ActionType == ActionType.Expression);

            Assert.Equal(ActionStatus.Completed, RunExpression(expression, ActionType.InitCalculatedExpression));
            // The init stores exactly one definition. The delete, run on the same stored
            // expression, leaves none and removes the expression's row.
            Assert.Equal(1, Count(Definitions));
            Assert.Equal(ActionStatus.Completed, RunExpression(expression, ActionType.DeleteCalculatedExpression));
            Assert.Equal(0, Count(Definitions));
            Assert.Equal(0, Count(db => db.CalculatedExpressions.Where(e => e.Id == expression.Id)));
        }
    }
}
