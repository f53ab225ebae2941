using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.SharePoint.Client;
using Xunit;
using zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations;
using zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations.Calculations.DataObjects;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;
using zenririx.SPNotifications.DataAccess.Factories;
using zenririx.SPNotifications.DataAccess.Models;
using zenririx.Tests.CSOM;

namespace zenririx.Tests.ActionsJob
{
    /// <summary>
    /// Part 004's aggregation calculation as AggregationValueLoader joins it: the processor BlockFactory picks for
    /// the aggregation's function and source column type, run over the stored values of the chosen parents on the
    /// SQL Server stand-in. BlockFactory and the processors are internal (global namespace): reached by name.
    /// </summary>
    public class AggregationTests
    {
        private static List<ItemAggregationValue> Aggregate(int functionId, string columnType, IQueryable values)
        {
            var library = typeof(InitAggregationAction).Assembly;
            var factory = Activator.CreateInstance(library.GetType("BlockFactory"));
            var processor = factory.GetType().GetMethod("CreateBlock").Invoke(factory, new object[] { functionId, columnType });
            return (List<ItemAggregationValue>)processor.GetType().GetMethod("AggregateItems").Invoke(processor, new object[] { values });
        }

        private static object New(string type, params object[] args) => Activator.CreateInstance(typeof(InitAggregationAction).Assembly.GetType(type),
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);

        private static void Call(object target, string method, params object[] args) => target.GetType().GetMethod(method).Invoke(target, args);

        /// <summary>
        /// AggregationValueLoader.Calculate, the last step of an init: each target item gets the sum of the values
        /// stored under it; an item without values gets the processor's fallback (0 for a sum). Then CalculateForItems,
        /// the last step of a recalculation, for one parent.
        /// </summary>
        [Fact]
        public void CalculateWritesEachTargetItemTheAggregateOfItsValues()
        {
            var url = TestSite.Create(@"{ 'Webs': [ { 'Title': 'Agg', 'Lists': [ { 'Title': 'Totals', 'Url': 'Lists/Totals',
                'Id': '0d7f3c52-8f7e-4f3e-9a55-1c2b3d4e5f60', 'Fields': [ { 'InternalName': 'Total', 'Type': 'Number' } ],
                'Items': [ { 'Id': 7, 'Values': { 'Title': 'P7', 'Total': 1 } }, { 'Id': 8, 'Values': { 'Title': 'P8' } },
                           { 'Id': 9, 'Values': { 'Title': 'P9', 'Total': 4 } } ] } ] } ] }");
            using (var uow = new UnitOfWork())
            {
                var aggregation = new Aggregation { TenantId = Guid.NewGuid(), WebUrl = url, SourceListUrl = "Lists/Parts", SourceListId = Guid.NewGuid(),
                    TargetListUrl = "Lists/Totals", TargetListId = new Guid("0d7f3c52-8f7e-4f3e-9a55-1c2b3d4e5f60"), TargetColumnName = "Total",
                    SourceColumnName = "Amount", SourceColumnType = "Number", Function = new AggregationFunction { DisplayName = "Sum", SystemName = "Total", Order = 1 } };
                uow.AggregationRepository.Insert(aggregation);
                uow.Save();
                // The function ids as 011's migration seed numbers them (1 Total = sum); the stand-in's schema does not seed them.
                aggregation.FunctionId = 1;

                var repository = new ValuesRepositoryFactory(uow).GetRepository("Number");
                repository.AddOrUpdateValues(new[]
                {
                    new AggregationValueModel { ItemId = 1, ParentId = 7, Value = 2.5, AggregationId = aggregation.Id },
                    new AggregationValueModel { ItemId = 2, ParentId = 7, Value = 4.0, AggregationId = aggregation.Id },
                    new AggregationValueModel { ItemId = 3, ParentId = 8, Value = 10.0, AggregationId = aggregation.Id },
                });
                uow.Save();

                var context = New("AggregationContext");
                Call(context, "SetAggregation", aggregation);
                Call(context, "SetValuesRepository", repository);
                Call(context, "SetLogger", New("AggregationActionLog", aggregation, new zenririx.SPNotifications.DataAccess.Entities.Action(), "test"));
                Call(New("AggregationValueLoader", context), "Calculate", new CancellationToken?());

                // A recalculation reloads only the parents it is given: 9 gets its new value, 7 keeps 6.5 though its
                // values changed too.
                repository.AddOrUpdateValues(new[]
                {
                    new AggregationValueModel { ItemId = 4, ParentId = 9, Value = 3.0, AggregationId = aggregation.Id },
                    new AggregationValueModel { ItemId = 1, ParentId = 7, Value = 100.0, AggregationId = aggregation.Id },
                });
                uow.Save();
                Call(New("AggregationValueLoader", context), "CalculateForItems", new[] { 9 }, new CancellationToken?());
            }

            using (var sp = new ClientContext(url))
            {
                var items = sp.Web.Lists.GetByTitle("Totals").GetItems(new Microsoft.SharePoint.Client.CamlQuery { ViewXml = "<View Scope='RecursiveAll' />" });
                sp.Load(items);
                sp.ExecuteQuery();
                Assert.Equal(new[] { "7:6.5", "8:10", "9:3" }, items.Select(i => i.Id + ":" + Convert.ToString(i["Total"], System.Globalization.CultureInfo.InvariantCulture)));
            }
        }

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

                var repository = new ValuesRepositoryFactory(uow).GetRepository("DateTime");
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
                Assert.Equal(new[] { "7:" + may9, "8:" + june1 }, max.OrderBy(v => v.ItemId).Select(v => v.ItemId + ":" + v.Value));

                var min = Aggregate(3, "DateTime", repository.GetQueryByAggregationIdAndParentListItems(aggregation.Id, new[] { 7 }));
                Assert.Equal(may3, Assert.Single(min).Value);
            }
        }

        /// <summary>
        /// A delete (BaseDeleteAggregationAction.DoInternalWork, what Execute runs): the aggregation's webhook
        /// definitions (stored under ActionType.Aggregation by the init) and its row go; another one's definition stays.
        /// </summary>
        [Fact]
        public void DeleteRemovesTheAggregationAndOnlyItsWebhookDefinitions()
        {
            using (var uow = new UnitOfWork())
            {
                Aggregation New() => new Aggregation { TenantId = Guid.NewGuid(), WebUrl = "http://127.0.0.1:8089/sites/del", SourceListUrl = "/Lists/S",
                    SourceListId = Guid.NewGuid(), TargetListUrl = "/Lists/T", TargetListId = Guid.NewGuid(), FunctionId = 1 };
                Aggregation doomed = New(), kept = New();
                uow.AggregationRepository.Insert(doomed);
                uow.AggregationRepository.Insert(kept);
                uow.Save();
                string doomedKey = Guid.NewGuid().ToString(), keptKey = Guid.NewGuid().ToString();
                uow.WebHookActionDefinitionRepository.AddOrUpdate(doomedKey, ActionType.Aggregation, doomed.Id, DateTime.UtcNow.AddDays(30));
                uow.WebHookActionDefinitionRepository.AddOrUpdate(keptKey, ActionType.Aggregation, kept.Id, DateTime.UtcNow.AddDays(30));
                var action = uow.ActionsRepository.Add(doomed.TenantId, ActionType.DeleteAggregation, new[] { "del-" + doomedKey }, "del-" + doomedKey);
                uow.AggregationActionsRepository.Insert(new AggregationAction { Action = action, Aggregation = doomed });
                var keptAction = uow.ActionsRepository.Add(kept.TenantId, ActionType.InitAggregation, new[] { "init-" + keptKey }, "init-" + keptKey);
                uow.AggregationActionsRepository.Insert(new AggregationAction { Action = keptAction, Aggregation = kept });
                uow.Save();

                new DeleteAggregationAction().DoInternalWork(uow, action, false);
                // as Execute ends it, so Functions.Run never takes it
                uow.ActionsRepository.MakeCompleted(action);
                uow.Save();

                using (var db = new NotificationsContext())
                {
                    Assert.Empty(db.Aggregations.Where(a => a.Id == doomed.Id).ToList());
                    Assert.Equal(new[] { kept.Id }, db.WebHookActionDefinitions.Where(d => d.StateKey == doomedKey || d.StateKey == keptKey).Select(d => d.SourceId).ToList());
                    // the other aggregation's pending action stays
                    Assert.Equal(new[] { keptAction.Id }, db.AggregationActions.Where(a => a.AggregationId == kept.Id).Select(a => a.ActionId).ToList());
                }
            }
        }
    }
}
