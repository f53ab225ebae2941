using System.Collections.Generic;
using System.Linq;
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPApps.Common.CamlQuery.CAML;
using zenririx.SPApps.Common.CamlQuery.Models;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.BatchValueLoaders;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.BatchValueLoaders.Parameters;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.CAML;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations.Values;
using zenririx.SPNotifications.DataAccess.Factories;
using zenririx.SPNotifications.DataAccess.Models;
using zenririx.SPNotifications.DataAccess.Repositories.Aggregations.Values;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations
{
    /// <summary>
    /// Brings an aggregation up to date using the source-list changes recorded since the last saved
    /// change token: it removes values for deleted items, reloads changed items and recalculates
    /// the affected parents.
    /// </summary>
    public class RecalculateAggregationAction : BaseTransactionalAction
    {
        public RecalculateAggregationAction() { }

        public override void DoInternalWork(UnitOfWork unitOfWork, Action action, bool wasFailed)
        {
            Aggregation aggregation;
            var shouldBeProcessed = new List<RecalculatedItem>();

            aggregation = unitOfWork.AggregationActionsRepository.GetAggregationByActionId(action.Id);
            ActionsExecutionHelper.ThrowErrorIfActionCannotBeRecalculated(aggregation);

            Logger = new AggregationActionLog(aggregation, action, GetActionName());
            Logger.LogEvent(StatItemEvents.CALCULATION_RECREATION_STARTED);
            // Other queued actions with the same hash are removed, because this recalculation
            // already covers their work.
            unitOfWork.ActionsRepository.DeleteAllActionsByHashExcept(action);

            //Deleting Values
            var configurator = new ChangeLogProcessor(aggregation, unitOfWork, Logger);
            var config = configurator.ReadChanges();

            var repository = new ValuesRepositoryFactory(unitOfWork).GetRepository(aggregation.SourceColumnType);
            // BatchDelete returns the deleted rows. Their LookupId and LookupValue1 name the
            // parents whose totals must be recalculated.
            var idsForDelete = repository.BatchDelete(config.IDsForDelete, aggregation.Id);

            shouldBeProcessed.AddRange(FromValues(idsForDelete));

            // The deletions are saved before new values are fetched, so a failure while fetching
            // does not bring back the values that were removed.
            unitOfWork.Save();

            var context = new AggregationContext();
            context.SetAggregation(aggregation);
            context.SetValuesRepository(repository);
            context.SetEnabled(aggregation.IncrementVersion);
            context.SetLogger(Logger);

            var valueLoader = new AggregationValueLoader(context);

            if (config.HasItemsForRetreiving())
            {
                var additionalValueModel = RelationshipFactory.CreateRelationship(
                    aggregation.Relationship, aggregation.SourceLookupColumnName,
                    aggregation.SourceListUrl, aggregation.TargetListUrl);

                //NOTE: We need to process the items by batches defined by CAML query.
                // If there is a direct relationships, the items by ids loaded directly
                // but for lookup relationship now we're loading items by filter, where lookup
                // equal Ids so we need to group them
                var shouldBeAdded = FetchCamlItemsAndProcess(
                    config.GetItemIDs(), context, unitOfWork, additionalValueModel,
                    config.GetBatchEnumerator(), false);

                shouldBeProcessed.AddRange(shouldBeAdded);

                // The list returned here is not added to shouldBeProcessed, so the rows that this
                // step deletes do not trigger recalculation.
                InitLookupRelationshipItems(shouldBeProcessed, context,
                    unitOfWork, additionalValueModel);
            }

            // Ids and positions are collected into one set. -1 (the unset default) and 0 are
            // removed; for example, {5, -1, 7, 0, 5} becomes {5, 7}.
            var idsForRetrieving = new HashSet<int>();
            idsForRetrieving.UnionWith(shouldBeProcessed.Select(_ => _.GetId()));
            idsForRetrieving.UnionWith(shouldBeProcessed.Select(_ => _.GetPosition()));
            idsForRetrieving.ExceptWith(new[] { -1, 0 });

            if (idsForRetrieving.Any())
            {
                //NOTE: Need to re-init cache, because all children was deleted and
                //some parents still can have outdated id of child
                valueLoader.CalculateForItems(idsForRetrieving, CancellationToken);
            }

            // The change token is saved only after all the steps above succeed, so a failed run
            // reads the same changes again next time.
            configurator.SaveChangeToken(config);
            Logger.LogEvent(StatItemEvents.CALCULATION_RECREATION_FINISHED);
        }

        /// <summary>
        /// Method formats given values into RecalculatedItem
        /// </summary>
        /// <param name="values">Collection of downloaded non-processed (or partially processed) values</param>
        private IEnumerable<RecalculatedItem> FromValues(IEnumerable<BaseValue> values)
        {
            return values.Select(_ =>
            {
                var item = new RecalculatedItem();
                item.SetId(_.ParentItemId);
                item.SetPosition(_.ParentItemId);
                return item;
            });
        }

        /// <summary>
        /// Method initialize all child items if a parent have a lookup list
        /// </summary>
        /// <param name="items">Collection of already processed parents items</param>
        /// <param name="context">Action Context</param>
        /// <param name="additionalValueModel">Predicate defines, how the value will be sent</param>
        private List<RecalculatedItem> InitLookupRelationshipItems(List<RecalculatedItem> items,
            AggregationContext context, UnitOfWork unitOfWork,
            IListItemResolver additionalValueModel)
        {
            var result = new List<RecalculatedItem>();
            var aggregation = context.GetAggregation();
            // Only the ChildAsRow relationship has child rows that need to be reloaded by parent
            // id.
            if (aggregation.Relationship != RelationshipMode.ChildAsRow) return result;

            // Uses the ids of the items collected so far, which are the lookup ids of the deleted
            // and re-mapped values. Duplicates are removed so that each id is queried only once.
            var ids = items
                .Where(_ => _.GetId() != -1)
                .Select(_ => _.GetId().ToString())
                .Where(_ => !string.IsNullOrEmpty(_))
                .Distinct()
                .ToList();

            if (!ids.Any()) return result;

            var itemsConfig = CamlConfigurationFactory.BuildCamlConfiguration(aggregation, false);
            var needClearDefaultValues = false;
            //old list filters may contains filters for deleted values
            if (!string.IsNullOrEmpty(itemsConfig.Caml))
            {
                var view = View.GetFromCaml(itemsConfig.Caml);
                if (view?.Query?.Where.FilterElement != null)
                {
                    // The filter is removed so that children are found even when they no longer
                    // match it. Values fetched without the filter are then flagged for clearing.
                    view.Query.Where.FilterElement = null;
                    itemsConfig.Caml = view.GetCAML();
                    needClearDefaultValues = true;
                }
            }

            var configurator = new BatchedCamlQueryConfiguration(itemsConfig, aggregation.SourceListUrl);
            foreach (var lookupId in ids)
            {
                configurator.AddValue(lookupId);
            }

            // The query runs only when at least one lookup id was added.
            if (configurator.GetValues().Any())
            {
                result = FetchCamlItemsAndProcess(null, context, unitOfWork,
                    additionalValueModel, configurator.CreateViews(),
                    needClearDefaultValues);
            }

            return result;
        }

        /// <summary>
        /// Method fetch all items that defined by CAML query
        /// and ititialize cache of new values
        /// </summary>
        /// <param name="additionalIDs">Item ids, that should be processed with CAML query</param>
        /// <param name="context">Dynamic context that contains Aggregation object and IValueRepository</param>
        /// <param name="additionalValueModel">Predicate defines, how the values will be initialized</param>
        /// <param name="enumerator">CAML query enumerator, that defines
        /// how an list Item will be splitted into a few subcalls (because a result query size is limited)</param>
        /// <returns>Collection of processed items</returns>
        private List<RecalculatedItem> FetchCamlItemsAndProcess(List<int> additionalIDs,
            AggregationContext context, UnitOfWork unitOfWork,
            IListItemResolver additionalValueModel,
            IEnumerator<View> enumerator, bool clearDefaultValues)
        {
            var result = new List<RecalculatedItem>();
            var aggregation = context.GetAggregation();
            using (var sourceContext = GetClientContext(aggregation))
            {
                var parameters = new CalculationBatchListItemsParameters(aggregation.SourceListId, null);
                var valueLoader = new ActionsBatchValueLoader(sourceContext, parameters, Logger);
                var resultProcessor = new AggregationValueMapper(aggregation, additionalValueModel);
                var allProcessed = new List<AggregationValueModel>();

                valueLoader.ProcessItems += (items, values) =>
                {
                    var list = values.Cast<AggregationValueModel>().ToList();
                    resultProcessor.PostProcess(items, list);

                    allProcessed.AddRange(list);
                    unitOfWork.Save();
                };

                while (enumerator.MoveNext())
                {
                    var subCaml = enumerator.Current;
                    valueLoader.Parameters.Xml = subCaml.GetCAML();
                    valueLoader.GetAndProcessValues();
                }

                var deleted = ProcessDeletedItems(additionalIDs, allProcessed, context);
                result.AddRange(deleted);

                unitOfWork.Save();

                // The re-read values take the place of their deleted rows, as the init stores them;
                // their parents are recalculated too (a changed lookup gives an item a new parent).
                context.GetValuesRepository().AddOrUpdateValues(allProcessed);
                result.AddRange(allProcessed.Select(_ =>
                {
                    var item = new RecalculatedItem();
                    item.SetId(_.ParentId);
                    item.SetPosition(_.ParentId);
                    return item;
                }));

                unitOfWork.Save();
            }

            return result;
        }

        private IEnumerable<RecalculatedItem> ProcessDeletedItems(List<int> additionalIDs,
            List<AggregationValueModel> alreadyProcessed, AggregationContext context)
        {
            var aggregation = context.GetAggregation();
            var repository = context.GetValuesRepository();

            // The stored rows of every re-read item are deleted (the caller stores their new values),
            // which gives the parents they had.
            var processed = alreadyProcessed.Select(_ => _.ItemId).ToList();
            if (additionalIDs != null)
            {
                // Requested ids that returned no value are treated as removed from the source, so
                // their stored rows are deleted.
                processed.AddRange(additionalIDs.Where(_ => !alreadyProcessed.Any(x => x.ItemId == _)));
            }

            return repository
                .BatchDelete(processed, aggregation.Id)
                .Select(_ =>
                {
                    var item = new RecalculatedItem();
                    item.SetId(_.ParentItemId);
                    item.SetPosition(_.ParentItemId);
                    return item;
                });
        }

        /// <summary>
        /// Only the id and position are read in this class. Both must be set to a value other than
        /// -1 or 0 for the item to be recalculated.
        /// </summary>
        private sealed class RecalculatedItem
        {
            private int id;
            private int index;
            private int position;
            private bool wasFailed;
            private string text;

            public RecalculatedItem()
            {
                // -1 means that no index or position has been set. It is removed from the set of
                // ids before recalculation.
                SetIndex(-1);
                SetPosition(-1);
            }

            public int GetId()
            {
                return id;
            }

            public void SetId(int value)
            {
                id = value;
            }

            public int GetIndex()
            {
                return index;
            }

            public void SetIndex(int value)
            {
                index = value;
            }

            public int GetPosition()
            {
                return position;
            }

            public void SetPosition(int value)
            {
                position = value;
            }

            public bool GetWasFailed()
            {
                return wasFailed;
            }

            public void SetWasFailed(bool value)
            {
                wasFailed = value;
            }

            public string GetText()
            {
                return text;
            }

            public void SetText(string value)
            {
                text = value;
            }
        }
    }
}
