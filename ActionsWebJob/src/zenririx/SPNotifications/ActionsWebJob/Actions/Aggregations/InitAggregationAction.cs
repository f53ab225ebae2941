/*
 * Builds an aggregation's stored values from scratch by reading its source list in batches.
 * ProcessData records extra info about the source column and creates a change log on the first
 * run. It then subscribes to list change notifications and pages through the list with CAML
 * sub-queries. Each loaded batch is mapped, tagged with the aggregation id, written to the values
 * repository and saved. Once every batch is stored, AggregationValueLoader computes the results.
 * Cancellation is checked at the start and after each batch, so a cancel keeps the batches already
 * saved.
 */
using System.Linq;
using Microsoft.SharePoint.Client;
using zenririx.Common.Queue;
using zenririx.Common.ServiceData.Calculations;
using zenririx.CSOM;
using zenririx.CSOM.ColumnDataRetrievers;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.CamlQuery.CAML;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.BatchValueLoaders;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.BatchValueLoaders.Parameters;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.CAML;
using zenririx.SPNotifications.Common.Managers;
using zenririx.SPNotifications.Common.Subscriptions;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;
using zenririx.SPNotifications.DataAccess.Factories;
using zenririx.SPNotifications.DataAccess.Models;
using zenririx.SPNotifications.DataAccess.Repositories.Aggregations.Values;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations
{
    public class InitAggregationAction : BaseInitAction<Aggregation>
    {
        public InitAggregationAction() { }

        public override void ProcessData(Aggregation aggregation, UnitOfWork unitOfWork, Action action, bool wasFailed)
        {
            CancellationToken.ThrowIfCancellationRequested();

            // A new logger is created for each run, so events and counters belong to this
            // aggregation and action.
            Logger = new AggregationActionLog(aggregation, action, GetActionName());
            Logger.LogEvent(StatItemEvents.CALCULTION_INITIALIZATION_STARTED);

            InitSourceFieldAdditionalInfo(aggregation, unitOfWork);

            var factory = new ValuesRepositoryFactory(unitOfWork);
            // The values repository is chosen by the source column type.
            var repository = factory.GetRepository(aggregation.SourceColumnType);

            using (var sourceContext = GetClientContext(aggregation))
            {
                var dataProvider = new ListDataProvider(sourceContext);

                //Initial init
                if (aggregation.ChangeLog == null)
                {
                    // A null change log marks the first init. The list's last change date is read
                    // before any items are loaded, and that date is stored in the new change log.
                    var changeDate = dataProvider.GetItemsLastChangeDate(aggregation.SourceListId);
                    aggregation.ChangeLog =
                        unitOfWork.ChangeLogRepository
                            .Add(aggregation.TenantId, aggregation.SourceListId, aggregation.SourceListUrl,
                                changeDate, true);
                    // Saved at once, so the new change log is stored before the subscription below
                    // uses it.
                    unitOfWork.Save();
                }

                // The first lock's key serves as the action id for the subscription and the
                // webhook record. First throws if the action holds no locks.
                var actionId = action.Locks.First().Key.ToString();
                //init aggregation notification subcription
                SubscribeCalculation(aggregation, actionId);

                var camlConfig = CamlConfigurationFactory.BuildCamlConfiguration(aggregation, false);

                var sourceList = sourceContext.Web.GetListById(aggregation.SourceListId);
                var itemsPosition = GetPosition();
                var itemId = GetPositionItemId();
                var camlEnumerator = new InitAggregationCamlConfiguration(camlConfig, sourceList, itemId).GetBatchEnumerator();
                var parameters = new CalculationBatchListItemsParameters(aggregation.SourceListId, null, itemsPosition);
                var valueLoader = new ActionsBatchValueLoader(sourceContext, parameters, Logger);

                var additionalValueModel =
                    RelationshipFactory.CreateRelationship(aggregation.Relationship,
                        aggregation.SourceLookupColumnName, aggregation.SourceListUrl, aggregation.TargetListUrl);
                var resultProcessor = new AggregationValueMapper(aggregation, additionalValueModel);
                var calculationInfo = InfoModel.FromJson(aggregation.Info);
                // A running count kept across batches by the handler's closure, so the logged
                // counter is cumulative: batches of 100 and 40 log 100 and then 140.
                var total = 0;

                // Runs once for each batch that GetAndProcessValues loads. Saving inside it
                // commits each batch even if a later batch fails or is cancelled.
                valueLoader.ProcessItems += (items, values) =>
                {
                    var list = values.Cast<AggregationValueModel>().ToList();
                    resultProcessor.PostProcess(items, list);

                    PostProcessRecords(repository, list, aggregation);
                    unitOfWork.Save();

                    total += list.Count;

                    Logger.LogCounter(total, StatItemCounters.CALC_VALUES_DOWNLOADED);

                    CancellationToken.ThrowIfCancellationRequested();
                };

                while (camlEnumerator.MoveNext())
                {
                    var subCaml = camlEnumerator.Current;
                    // Each sub-query replaces the loader's CAML, so one loader and one handler
                    // serve every batch.
                    valueLoader.Parameters.Xml = subCaml.GetCAML();
                    valueLoader.GetAndProcessValues();
                }
            }

            // The calculation starts only after all batches are stored, and it uses the same
            // repository and logger.
            var context = new AggregationContext();
            context.SetAggregation(aggregation);
            context.SetValuesRepository(repository);
            context.SetLogger(Logger);

            var aggregationValueLoader = new AggregationValueLoader(context);
            aggregationValueLoader.Calculate(CancellationToken);

            Logger.LogEvent(StatItemEvents.CALCULTION_INITIALIZATION_ENDED);
        }

        protected override Aggregation LoadCalculationEntity(UnitOfWork unitOfWork, Action action)
        {
            return unitOfWork.AggregationActionsRepository.GetAggregationByActionId(action.Id);
        }

        /// <summary>
        /// Gets extra metadata for the source column through a retriever chosen by column type. The
        /// client query runs only if PrepareData reports queued work. The result is saved on the
        /// aggregation before any values are loaded.
        /// </summary>
        protected void InitSourceFieldAdditionalInfo(Aggregation aggregation, UnitOfWork unitOfWork)
        {
            using (var sourceContext = GetClientContext(aggregation))
            {
                var dataRetrieversFactory = new ColumnDataRetrieversFactory();
                var retrieveDataInfo = new RetrieveDataInfo
                {
                    ListId = aggregation.SourceListId,
                    FieldName = aggregation.SourceColumnName
                };

                var columnRetriever = dataRetrieversFactory.GetAddtitionalColumnInfoRetrieverByFieldType(
                    aggregation.SourceColumnType, retrieveDataInfo);

                if (columnRetriever.PrepareData(sourceContext))
                {
                    sourceContext.ExecuteQueryRetry();
                }

                aggregation.SourceColumnData = columnRetriever.GetColumnInfo();

                unitOfWork.Save();
            }
        }

        /// <summary>
        /// Subscribes to list changes using the aggregation's change log. It then adds or updates a
        /// webhook definition keyed by the action id with a newly generated expiration date, and
        /// saves.
        /// </summary>
        private void SubscribeCalculation(Aggregation aggregation, string actionId)
        {
            var subscriptionManager = new SubscriptionManager(aggregation, aggregation.SourceListId);
            subscriptionManager.Subscribe(aggregation.ChangeLog, actionId);

            var expirationTime = WebHooksSubscriber.GenerateExpirationDate();
            UnitOfWork.WebHookActionDefinitionRepository.AddOrUpdate(actionId, ActionType.Aggregation,
                aggregation.Id, expirationTime);
            UnitOfWork.Save();
        }

        /// <summary>
        /// Stores a processed batch of source values as the aggregation's values (each tagged with
        /// the aggregation's id); the caller saves the unit of work after each batch.
        /// </summary>
        private void PostProcessRecords(IValuesRepository repository, System.Collections.Generic.List<AggregationValueModel> values, Aggregation aggregation)
        {
            // Each value is tagged before the write, so every stored row points to this
            // aggregation.
            values.ForEach(value => value.AggregationId = aggregation.Id);
            repository.AddOrUpdateValues(values);
        }
    }
}
