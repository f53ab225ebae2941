/*
 * Runs the aggregation feature both end to end and in pieces. Two tests build a SharePoint site
 * from JSON with TestSite.Create, store Aggregation rows through UnitOfWork, and run their init
 * and recalculation actions with JobRun.Run, then compare Read's formatted rows of the target
 * list. Two tests write per-parent values straight into a values repository and push a query of
 * them through the processor that Aggregate picks. The last test runs a delete directly and checks
 * the database through a fresh NotificationsContext. Every test makes its rows under new GUIDs, so
 * each one only matches the rows it made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using Xunit;
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations;
using zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations.Calculations.DataObjects;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;
using zenririx.SPNotifications.DataAccess.Factories;
using zenririx.SPNotifications.DataAccess.Models;
using zenririx.Tests.CSOM;
using zenririx.Tests.Notifications;

namespace zenririx.Tests.ActionsJob
{
    /// <summary>
    /// Part 004's aggregations: their init and recalculation actions, and the processor BlockFactory picks for the
    /// aggregation's function and source column type, run over the stored values of the chosen parents on the
    /// SQL Server stand-in. BlockFactory and the processors are internal (global namespace): reached by name. An init
    /// subscribes its list's webhook: the SharePoint stand-in's server and the notifications handler run (WebHookServers).
    /// </summary>
    [Collection("WebHookServers")]
    public class AggregationTests : IClassFixture<WebHookServers>
    {
        /// <summary>
        /// The processor comes from CreateBlock, called with functionId and columnType in that
        /// order. Its AggregateItems turns the query of stored values into one ItemAggregationValue
        /// per parent, with the parent id in ItemId. If the type or either method is not found by
        /// name, the call throws and the test fails. A processor that returns anything but a
        /// List&lt;ItemAggregationValue&gt; fails the cast.
        /// </summary>
        private static List<ItemAggregationValue> Aggregate(int functionId, string columnType, IQueryable values)
        {
            var library = typeof(InitAggregationAction).Assembly;
            var factory = Activator.CreateInstance(library.GetType("BlockFactory"));
            var processor = factory.GetType().GetMethod("CreateBlock").Invoke(factory, new object[] { functionId, columnType });
            return (List<ItemAggregationValue>)processor.GetType().GetMethod("AggregateItems").Invoke(processor, new object[] { values });
        }

        /// <summary>
        /// These ids are used as the JSON 'Id' of the source and target lists and as the cost
        /// lookup's LookupList, and the Aggregation rows refer to both as Guids. The RelatedList
        /// test reuses Costs as the id of its Works list.
        /// </summary>
        private const string Projects = "1e2a6f8b-3c2d-4e5f-8a9b-0c1d2e3f4a71", Costs = "1e2a6f8b-3c2d-4e5f-8a9b-0c1d2e3f4a72";

        /// <summary>
        /// Returns one string per item of the Projects list, found by title, as 'id:v1|v2|…' with
        /// the fields in the given order. The RecursiveAll view also takes items inside folders.
        /// </summary>
        private static string[] Read(string url, params string[] fields)
        {
            using (var sp = new ClientContext(url))
            {
                var items = sp.Web.Lists.GetByTitle("Projects").GetItems(new Microsoft.SharePoint.Client.CamlQuery { ViewXml = "<View Scope='RecursiveAll' />" });
                sp.Load(items);
                sp.ExecuteQuery();
                // Values are formatted with the invariant culture, so 2000.5 keeps its dot
                // whatever the machine's culture. An empty field becomes an empty string, which
                // gives rows such as '3:0||0|0'. The assertions compare whole arrays, so they
                // depend on the order in which the list returns its items.
                return items.Select(i => i.Id + ":" + string.Join("|", fields.Select(f => Convert.ToString(i[f], System.Globalization.CultureInfo.InvariantCulture)))).ToArray();
            }
        }

        /// <summary>
        /// Sum, max and count of the costs' Amount per project, and a count of their Title (a text column), each action
        /// run as the ActionsWebJob runs it: the init, then, after a cost changed, one moved to another project and one
        /// was added in SharePoint, the recalculation that the list's webhook queues. Project 3 has no cost at first.
        /// </summary>
        [Fact]
        public void InitAndRecalculationWriteEachProjectTheAggregateOfItsCosts()
        {
            // Projects carries one Number column per aggregation target. Costs 1 and 2 point at P1
            // and costs 3 and 4 at P2, and nothing points at P3.
            var url = TestSite.Create(@"{ 'Webs': [ { 'Title': 'Agg', 'Lists': [
                { 'Title': 'Projects', 'Url': 'Lists/Projects', 'Id': '" + Projects + @"', 'Fields': [ { 'InternalName': 'Total', 'Type': 'Number' },
                    { 'InternalName': 'MaxCost', 'Type': 'Number' }, { 'InternalName': 'Count', 'Type': 'Number' }, { 'InternalName': 'Named', 'Type': 'Number' } ],
                  'Items': [ { 'Id': 1, 'Values': { 'Title': 'P1' } }, { 'Id': 2, 'Values': { 'Title': 'P2' } }, { 'Id': 3, 'Values': { 'Title': 'P3' } } ] },
                { 'Title': 'Costs', 'Url': 'Lists/Costs', 'Id': '" + Costs + @"', 'Fields': [ { 'InternalName': 'Amount', 'Type': 'Number' },
                    { 'InternalName': 'Project', 'Type': 'Lookup', 'LookupList': '" + Projects + @"' } ],
                  'Items': [ { 'Id': 1, 'Values': { 'Title': 'a', 'Amount': 1200, 'Project': { 'LookupId': 1, 'LookupValue': 'P1' } } },
                             { 'Id': 2, 'Values': { 'Title': 'b', 'Amount': 800.5, 'Project': { 'LookupId': 1, 'LookupValue': 'P1' } } },
                             { 'Id': 3, 'Values': { 'Title': 'c', 'Amount': 5000, 'Project': { 'LookupId': 2, 'LookupValue': 'P2' } } },
                             { 'Id': 4, 'Values': { 'Title': 'd', 'Amount': 250, 'Project': { 'LookupId': 2, 'LookupValue': 'P2' } } } ] } ] } ] }");
            // A fresh tenant id ties the four aggregations and their actions together.
            var tenant = Guid.NewGuid();
            // function ids as 011's seed numbers them: 1 sum, 2 count, 4 max
            var aggregations = new[] { (1, "Amount", "Number", "Total"), (4, "Amount", "Number", "MaxCost"), (2, "Amount", "Number", "Count"), (2, "Title", "Text", "Named") }
                .Select(a => new Aggregation { TenantId = tenant, WebUrl = url, SourceListUrl = "Lists/Costs", SourceListId = new Guid(Costs), TargetListUrl = "Lists/Projects",
                    TargetListId = new Guid(Projects), FunctionId = a.Item1, SourceColumnName = a.Item2, SourceColumnType = a.Item3, TargetColumnName = a.Item4,
                    SourceLookupColumnName = "Project", Relationship = RelationshipMode.SPLookup }).ToList();
            // RunAll reads each a.Id, so the rows are inserted and saved before it runs.
            using (var uow = new UnitOfWork())
            {
                aggregations.ForEach(uow.AggregationRepository.Insert);
                uow.Save();
            }
            // Runs the given action type once per aggregation and links the action JobRun creates
            // to that aggregation through an AggregationAction row. Every run must end Completed,
            // and Assert.All reports every failing aggregation instead of stopping at the first.
            void RunAll(ActionType type) => Assert.All(aggregations, a => Assert.Equal(ActionStatus.Completed,
                JobRun.Run(type, tenant, a.SourceListUrl, a.Id, (uow, action) => uow.AggregationActionsRepository.Insert(new AggregationAction { Action = action, AggregationId = a.Id }))));

            RunAll(ActionType.InitAggregation);
            // After init, P1 sums 1200 + 800.5 = 2000.5, with max 1200 and 2 for both counts. P2
            // sums 5000 + 250 = 5250. P3 has no cost, so its sum and both counts are 0 while its
            // max stays empty.
            Assert.Equal(new[] { "1:2000.5|1200|2|2", "2:5250|5000|2|2", "3:0||0|0" }, Read(url, "Total", "MaxCost", "Count", "Named"));

            // Three edits go in one batch: cost 3 drops to 4000, cost 4 moves from P2 to P1, and a
            // new cost 'e' of 300 goes to P3. They are made only in SharePoint; the database is
            // not touched.
            using (var sp = new ClientContext(url))
            {
                var costs = sp.Web.Lists.GetById(new Guid(Costs));
                var changed = costs.GetItemById(3);
                changed["Amount"] = 4000;
                changed.Update();
                var moved = costs.GetItemById(4);
                moved["Project"] = new FieldLookupValue { LookupId = 1 };
                moved.Update();
                var added = costs.AddItem(new ListItemCreationInformation());
                added["Title"] = "e";
                added["Amount"] = 300;
                added["Project"] = new FieldLookupValue { LookupId = 3 };
                added.Update();
                sp.ExecuteQuery();
            }
            // The recalculation has to pick up all three edits from SharePoint, including the new
            // item and the one that changed parent.
            RunAll(ActionType.RecalculateAggregation);
            // P1 now has 1200 + 800.5 + 250 = 2250.5 from three costs and still a max of 1200. P2
            // keeps only cost 3 at 4000, and P3 has the new 300.
            Assert.Equal(new[] { "1:2250.5|1200|3|3", "2:4000|4000|1|1", "3:300|300|1|1" }, Read(url, "Total", "MaxCost", "Count", "Named"));
        }

        /// <summary>
        /// The RelatedList mode: the top-level folders of Works carry the Project lookup, and each item under a folder
        /// (also in a subfolder) counts for the folder's project; the item outside any folder counts for none. Init,
        /// then the recalculation after a cost in the subfolder changed.
        /// </summary>
        [Fact]
        public void RelatedListSumsTheItemsOfEachTopLevelFolderIntoItsProject()
        {
            // In Works, FSObjType 1 marks the folders F1, F2 and Sub. FileDirRef puts Sub and item
            // a under F1, item b in F1/Sub and item c in F2, while 'loose' sits at the root. Only
            // F1 and F2 carry the Project lookup.
            var url = TestSite.Create(@"{ 'Webs': [ { 'Title': 'Rel', 'Lists': [
                { 'Title': 'Projects', 'Url': 'Lists/Projects', 'Id': '" + Projects + @"', 'Fields': [ { 'InternalName': 'Total', 'Type': 'Number' } ],
                  'Items': [ { 'Id': 1, 'Values': { 'Title': 'P1' } }, { 'Id': 2, 'Values': { 'Title': 'P2' } }, { 'Id': 3, 'Values': { 'Title': 'P3' } } ] },
                { 'Title': 'Works', 'Url': 'Lists/Works', 'Id': '" + Costs + @"', 'Fields': [ { 'InternalName': 'Amount', 'Type': 'Number' },
                    { 'InternalName': 'Project', 'Type': 'Lookup', 'LookupList': '" + Projects + @"' } ],
                  'Items': [ { 'Id': 1, 'Values': { 'Title': 'F1', 'FSObjType': 1, 'Project': { 'LookupId': 1, 'LookupValue': 'P1' } } },
                             { 'Id': 2, 'Values': { 'Title': 'F2', 'FSObjType': 1, 'Project': { 'LookupId': 2, 'LookupValue': 'P2' } } },
                             { 'Id': 3, 'Values': { 'Title': 'Sub', 'FSObjType': 1, 'FileDirRef': 'F1' } },
                             { 'Id': 4, 'Values': { 'Title': 'a', 'Amount': 100, 'FileDirRef': 'F1' } },
                             { 'Id': 5, 'Values': { 'Title': 'b', 'Amount': 250, 'FileDirRef': 'F1/Sub' } },
                             { 'Id': 6, 'Values': { 'Title': 'c', 'Amount': 400, 'FileDirRef': 'F2' } },
                             { 'Id': 7, 'Values': { 'Title': 'loose', 'Amount': 999 } } ] } ] } ] }");
            var tenant = Guid.NewGuid();
            // One sum of Amount into Total in RelatedList mode. SourceLookupColumnName names the
            // Project lookup that the top-level folders carry.
            var aggregation = new Aggregation { TenantId = tenant, WebUrl = url, SourceListUrl = "Lists/Works", SourceListId = new Guid(Costs), TargetListUrl = "Lists/Projects",
                TargetListId = new Guid(Projects), FunctionId = 1, SourceColumnName = "Amount", SourceColumnType = "Number", TargetColumnName = "Total",
                SourceLookupColumnName = "Project", Relationship = RelationshipMode.RelatedList };
            using (var uow = new UnitOfWork())
            {
                uow.AggregationRepository.Insert(aggregation);
                uow.Save();
            }
            // Runs one action for this aggregation and returns its final status, so each step can
            // assert Completed.
            ActionStatus Run(ActionType type) => JobRun.Run(type, tenant, aggregation.SourceListUrl, aggregation.Id,
                (uow, action) => uow.AggregationActionsRepository.Insert(new AggregationAction { Action = action, AggregationId = aggregation.Id }));

            Assert.Equal(ActionStatus.Completed, Run(ActionType.InitAggregation));
            // After init, P1 gets a 100 + b 250 = 350, with b counted through the subfolder Sub.
            // P2 gets c's 400. P3 has no folder and gets 0, and loose's 999 reaches no project.
            Assert.Equal(new[] { "1:350", "2:400", "3:0" }, Read(url, "Total"));

            using (var sp = new ClientContext(url))
            {
                // Item b, inside the subfolder, rises from 250 to 350, so the recalculation must
                // map a nested item back to F1's project. P1 becomes 100 + 350 = 450 and the
                // others stay as they were.
                var changed = sp.Web.Lists.GetById(new Guid(Costs)).GetItemById(5);
                changed["Amount"] = 350;
                changed.Update();
                sp.ExecuteQuery();
            }
            Assert.Equal(ActionStatus.Completed, Run(ActionType.RecalculateAggregation));
            Assert.Equal(new[] { "1:450", "2:400", "3:0" }, Read(url, "Total"));
        }

        /// <summary>
        /// Stores DateTime values for parents 7, 8 and 9 directly in the DateTime values
        /// repository. It then aggregates only parents 7 and 8 with max, and parent 7 alone with
        /// min. The Aggregation row and its new AggregationFunction exist only so the values have
        /// an AggregationId; no SharePoint call is made.
        /// </summary>
        [Fact]
        public void DateTimeMaxAndMinTakeTheLatestAndEarliestDatePerParent()
        {
            using (var uow = new UnitOfWork())
            {
                var aggregation = new Aggregation { TenantId = Guid.NewGuid(), WebUrl = "http://127.0.0.1:8089/sites/agg", SourceListUrl = "/Lists/S",
                    SourceListId = Guid.NewGuid(), TargetListUrl = "/Lists/T", TargetListId = Guid.NewGuid(), SourceColumnType = "DateTime",
                    Function = new AggregationFunction { DisplayName = "Max", SystemName = "MAX", Order = 4 } };
                uow.AggregationRepository.Insert(aggregation);
                uow.Save();

                // The repository is picked by the column type string, the same type passed to
                // Aggregate below.
                var repository = new ValuesRepositoryFactory(uow).GetRepository("DateTime");
                // The three values increase in the order declared. Parent 7 holds the first two,
                // and parents 8 and 9 each hold the last.
                DateTime may3 = new DateTime(2024, 5, 3), may9 = new DateTime(2024, 5, 9), june1 = new DateTime(2024, 6, 1);
                repository.AddOrUpdateValues(new[]
                {
                    new AggregationValueModel { ItemId = 1, ParentId = 7, Value = may3, AggregationId = aggregation.Id },
                    new AggregationValueModel { ItemId = 2, ParentId = 7, Value = may9, AggregationId = aggregation.Id },
                    new AggregationValueModel { ItemId = 3, ParentId = 8, Value = june1, AggregationId = aggregation.Id },
                    new AggregationValueModel { ItemId = 4, ParentId = 9, Value = june1, AggregationId = aggregation.Id },
                });
                uow.Save();

                // Parent 9 is not asked for, so it gets no result.
                var max = Aggregate(4, "DateTime", repository.GetQueryByAggregationIdAndParentListItems(aggregation.Id, new[] { 7, 8 }));
                // Function id 4 gives parent 7 its larger value and parent 8 its only value. The
                // results are sorted by ItemId because the processor's order is not asserted. Both
                // sides format the date with the same default ToString, so the comparison holds in
                // any culture.
                Assert.Equal(new[] { "7:" + may9, "8:" + june1 }, max.OrderBy(v => v.ItemId).Select(v => v.ItemId + ":" + v.Value));

                // Function id 3 gives the minimum, parent 7's earlier value. Assert.Single also
                // checks that exactly one row comes back for the one parent asked.
                var min = Aggregate(3, "DateTime", repository.GetQueryByAggregationIdAndParentListItems(aggregation.Id, new[] { 7 }));
                Assert.Equal(may3, Assert.Single(min).Value);
            }
        }

        /// <summary>An item whose text column is empty has no value; it is stored with the rest of its batch.</summary>
        [Fact]
        public void TextValuesAreStoredWhenOneOfThemIsEmpty()
        {
            // Item 2's null value sits in the same batch as a text value. A count of 2 shows both
            // rows were saved, not just the one with text.
            using (var uow = new UnitOfWork())
            {
                var aggregation = new Aggregation { TenantId = Guid.NewGuid(), WebUrl = "http://127.0.0.1:8089/sites/agg", SourceListUrl = "/Lists/S",
                    SourceListId = Guid.NewGuid(), TargetListUrl = "/Lists/T", TargetListId = Guid.NewGuid(), SourceColumnType = "Text",
                    Function = new AggregationFunction { DisplayName = "Count", SystemName = "COUNT", Order = 2 } };
                uow.AggregationRepository.Insert(aggregation);
                uow.Save();

                var repository = new ValuesRepositoryFactory(uow).GetRepository("Text");
                repository.AddOrUpdateValues(new[]
                {
                    new AggregationValueModel { ItemId = 1, ParentId = 7, Value = "Open", AggregationId = aggregation.Id },
                    new AggregationValueModel { ItemId = 2, ParentId = 7, Value = null, AggregationId = aggregation.Id },
                });
                uow.Save();

                Assert.Equal(2, repository.GetQueryByAggregationId(aggregation.Id).Count());
            }
        }

        /// <summary>
        /// A delete (BaseDeleteAggregationAction.DoInternalWork, what Execute runs): the aggregation's webhook
        /// definitions (stored under ActionType.Aggregation by the init) and its row go; another one's definition stays.
        /// </summary>
        [Fact]
        public void DeleteRemovesTheAggregationAndOnlyItsWebhookDefinitions()
        {
            // Two aggregations each get a webhook definition and a pending action, but only the
            // first gets a DeleteAggregation action.
            using (var uow = new UnitOfWork())
            {
                // The two aggregations differ only in their fresh GUIDs and Ids, so the delete
                // must choose what to remove by Id, not by site or list URL.
                Aggregation New() => new Aggregation { TenantId = Guid.NewGuid(), WebUrl = "http://127.0.0.1:8089/sites/del", SourceListUrl = "/Lists/S",
                    SourceListId = Guid.NewGuid(), TargetListUrl = "/Lists/T", TargetListId = Guid.NewGuid(), FunctionId = 1 };
                Aggregation doomed = New(), kept = New();
                uow.AggregationRepository.Insert(doomed);
                uow.AggregationRepository.Insert(kept);
                uow.Save();
                // Random state keys keep these definitions apart from rows of other runs; the
                // query below filters on them.
                string doomedKey = Guid.NewGuid().ToString(), keptKey = Guid.NewGuid().ToString();
                uow.WebHookActionDefinitionRepository.AddOrUpdate(doomedKey, ActionType.Aggregation, doomed.Id, DateTime.UtcNow.AddDays(30));
                uow.WebHookActionDefinitionRepository.AddOrUpdate(keptKey, ActionType.Aggregation, kept.Id, DateTime.UtcNow.AddDays(30));
                // The delete action is linked to doomed and an init action to kept, so the last
                // assertion can show that the delete leaves another aggregation's action row.
                var action = uow.ActionsRepository.Add(doomed.TenantId, ActionType.DeleteAggregation, new[] { "del-" + doomedKey }, "del-" + doomedKey);
                uow.AggregationActionsRepository.Insert(new AggregationAction { Action = action, Aggregation = doomed });
                var keptAction = uow.ActionsRepository.Add(kept.TenantId, ActionType.InitAggregation, new[] { "init-" + keptKey }, "init-" + keptKey);
                uow.AggregationActionsRepository.Insert(new AggregationAction { Action = keptAction, Aggregation = kept });
                uow.Save();

                new DeleteAggregationAction().DoInternalWork(uow, action, false);
                // as Execute ends it, so Functions.Run never takes it
                uow.ActionsRepository.MakeCompleted(action);
                uow.Save();

                // A new context reads the database afresh, so the assertions see what was saved,
                // not what the unit of work still tracks.
                using (var db = new NotificationsContext())
                {
                    Assert.Empty(db.Aggregations.Where(a => a.Id == doomed.Id).ToList());
                    // Of the two definitions, found by their state keys, only the one whose
                    // SourceId is kept's remains.
                    Assert.Equal(new[] { kept.Id }, db.WebHookActionDefinitions.Where(d => d.StateKey == doomedKey || d.StateKey == keptKey).Select(d => d.SourceId).ToList());
                    // the other aggregation's pending action stays
                    Assert.Equal(new[] { keptAction.Id }, db.AggregationActions.Where(a => a.AggregationId == kept.Id).Select(a => a.ActionId).ToList());
                }
            }
        }
    }
}
