/*
 * Sets up a list-values calculation from scratch. Column references are synchronized with the
 * change log, column metadata is fetched from SharePoint in one batched round trip and saved, and
 * then each list in the configuration is processed in turn. For each list, the calculation is
 * subscribed to change notifications and a webhook definition is recorded. The list is then either
 * skipped, when every column already has saved values, or its items are paged through with a batch
 * loader. Paging resumes from the lowest item id saved across the columns, or from a stored
 * position when a forced load is requested. Subclasses decide which change-log references belong
 * to the calculation and how they are attached to its entity.
 */
using Microsoft.SharePoint.Client;
using zenririx.CSOM.ColumnDataRetrievers;
using zenririx.SPApps.Common.CamlQuery.Models;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Calculating;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Models;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.BatchValueLoaders;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.BatchValueLoaders.Parameters;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.CAML;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.ValueProviders;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.ValueProviders.ItemsProcessingManagers;
using zenririx.SPNotifications.ActionsWebJob.Exceptions;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.Common.Subscriptions;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Factories;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zenririx.SPNotifications.ActionsWebJob.Actions
{
    public abstract class ListValuesBaseInitAction<T> : BaseInitAction<T> where T : CalculationBase
    {
        /// <summary>
        /// Registers the change log for notifications under the key of the action lock that matches
        /// this tenant and list URL. It then stores the webhook definition for that key with a
        /// newly generated expiration date and saves it.
        /// </summary>
        protected void SubscribeForChanges(InitActionSubscriptionConfiguration configuration, IRetrievableConfiguration calculationConfiguration)
        {
            var subscriber = new SubscriptionManager(calculationConfiguration, configuration.ChangeLog.ListId);
            // The lock value is compared case-insensitively with the formatted tenant and list
            // URL. First throws InvalidOperationException when the action holds no such lock, so
            // the lock must exist before subscribing.
            var key = Action.Locks.First(l => string.Equals(l.Value, string.Format(Resources.AD_SiteCollectionListUrlsFormat, Action.TenantId, configuration.ListUrl), StringComparison.OrdinalIgnoreCase)).Key.ToString();
            subscriber.Subscribe(configuration.ChangeLog, key);

            var webhookExpirationDate = WebHooksSubscriber.GenerateExpirationDate();

            UnitOfWork.WebHookActionDefinitionRepository.AddOrUpdate(key, configuration.ActionType, CalculationEntity.Id, webhookExpirationDate);
            UnitOfWork.Save();
        }

        /// <summary>
        /// Column metadata is resolved for every reference before any list is processed, so each
        /// list's processing sees change-log columns whose ColumnData is already set and saved.
        /// </summary>
        protected void PopulateData(InitActionPopulateDataConfiguration configuration)
        {
            var columnReferences = this.EnsureChangeLogColumnReferences(configuration);

            var changeLogColumns = columnReferences.Select(r => r.ChangeLogColumn).ToList();
            var columnDataRetrieversFactory = new ColumnDataRetrieversFactory();
            // Dictionary.Add throws ArgumentException if the same change-log column appears twice
            // in the references.
            Dictionary<ChangeLogColumn, IColumnDataRetriever> columnDataRetrievers = new Dictionary<ChangeLogColumn, IColumnDataRetriever>();
            foreach (var changeLogColumn in changeLogColumns)
            {
                var retrieveDataInfo = new RetrieveDataInfo
                {
                    ListId = changeLogColumn.ChangeLog.ListId,
                    FieldName = changeLogColumn.FieldName
                };

                var columnDataRetriever = columnDataRetrieversFactory.GetAddtitionalColumnInfoRetrieverByFieldType(changeLogColumn.FieldType, retrieveDataInfo);
                columnDataRetrievers.Add(changeLogColumn, columnDataRetriever);
            }

            // Each retriever only queues its loads on the context, and this flag records whether
            // any of them did. As a result, at most one server round trip is made for all columns,
            // and none when nothing was queued.
            bool columnDataRetrieversRequireLoad = false;
            foreach (var columnDataRetriever in columnDataRetrievers)
            {
                if (columnDataRetriever.Value.PrepareData(configuration.Context))
                {
                    columnDataRetrieversRequireLoad = true;
                }
            }

            if (columnDataRetrieversRequireLoad)
            {
                configuration.Context.ExecuteQueryRetry();
            }

            // GetColumnInfo is read only after the query has run, because values queued by
            // PrepareData are not available until then.
            foreach (var columnDataRetriever in columnDataRetrievers)
            {
                var columnInfo = columnDataRetriever.Value.GetColumnInfo();
                columnDataRetriever.Key.ColumnData = columnInfo;
            }

            // Persists the ColumnData assigned to the change-log column entities above.
            UnitOfWork.Save();

            foreach (var listData in configuration.ListsDataInfo)
            {
                // Only references whose change log belongs to this list and tenant are passed on,
                // so last-executed times are updated just for the list being processed.
                var relatedColumnReferences = columnReferences
                    .Where(r =>
                        r.ChangeLogColumn.ChangeLog.ListId == listData.ListId
                        && r.ChangeLogColumn.ChangeLog.TenantId == listData.TenantId)
                    .ToList();
                ProcessData(configuration, listData, relatedColumnReferences);
            }
        }

        /// <summary>
        /// Returns the synchronized column references followed by the list-level references from
        /// GetChangelogReferences. Only the synchronized column references are handed to
        /// AddColumnReferencesToEntity, before the list-level ones are appended.
        /// </summary>
        protected virtual List<ChangeLogColumnReference> EnsureChangeLogColumnReferences(InitActionPopulateDataConfiguration configuration)
        {
            var changeLogSynchronizer = new ChangeLogSynchronizer(UnitOfWork, configuration.Context);
            var listReferences = GetChangelogReferences(configuration);
            var columnReferences = changeLogSynchronizer.SyncColumnReferences(configuration.ListsDataInfo, listReferences);

            AddColumnReferencesToEntity(configuration, columnReferences);

            columnReferences.AddRange(listReferences);

            return columnReferences;
        }

        /// <summary>
        /// Subscribe runs before the early return, so even a list that needs no loading is
        /// registered for change notifications.
        /// </summary>
        protected void ProcessData(InitActionPopulateDataConfiguration configuration, ListDataInfo listData, List<ChangeLogColumnReference> relatedColumnReferences)
        {
            var changeLog = UnitOfWork.ChangeLogRepository.GetBySourceListIdAndTenant(listData.ListId, listData.TenantId, listData.ListUrl);

            this.Subscribe(configuration, listData, changeLog);

            var columns = this.PrepareListDataColumns(listData, changeLog);

            // The flag is true when loading can be skipped: the previous run did not fail, no
            // forced load was asked for, and every column already has a saved value for this
            // change log. With no columns, All returns true and the list is skipped as well. A
            // skipped list also gets no last-executed time update.
            var forceLoad = !this.ActionWasFailed && !configuration.ForceLoad && columns.All(c => c.Repository.GetLastSavedValueByFieldName(changeLog.Id, c.DataBaseFieldName) != null);
            if (forceLoad)
            {
                return;
            }

            bool canProcess = !forceLoad;

            string processingXml = this.GetItemProcessingXML(listData);

            // The position says where paging starts; a null position starts from the first item.
            var position = this.GetPosition(columns, changeLog.Id, configuration.ForceLoad);


            var valueProviders = columns.Select(c => c.ChangeLogColumn).ToList();
            var valueProviderConfiguration = new ValueProviderConfiguration
            {
                ChangeLogColumns = valueProviders,
                ListUrl = listData.ListUrl,
                TenantId = listData.TenantId,
                ListId = listData.ListId
            };

            var parameter = new CalculationBatchListItemsParameters(listData.ListId, processingXml, position, valueProviderConfiguration);
            var valueLoader = this.GetItemsLoader(configuration, listData, changeLog, columns, canProcess, parameter);

            valueLoader.GetAndProcessValues();

            // Runs only after GetAndProcessValues returns, once all batches have been handed to
            // the items updater.
            this.UpdateColumnsLastExecutedTime(configuration, changeLog, relatedColumnReferences);
        }

        protected abstract List<ChangeLogColumnReference> GetChangelogReferences(InitActionPopulateDataConfiguration configuration);
        protected abstract void AddColumnReferencesToEntity(InitActionPopulateDataConfiguration configuration, List<ChangeLogColumnReference> columnReferences);

        /// <summary>
        /// Builds subscription settings from the action type, list URL and change log, then
        /// subscribes the calculation entity. Overriding this changes how each processed list is
        /// subscribed.
        /// </summary>
        protected virtual void Subscribe(InitActionPopulateDataConfiguration configuration, ListDataInfo listData, ChangeLog changeLog)
        {
            var subscriptionConfiguration = new InitActionSubscriptionConfiguration()
            {
                ActionType = configuration.ActionType,
                ListUrl = listData.ListUrl,
                ChangeLog = changeLog
            };
            this.SubscribeForChanges(subscriptionConfiguration, CalculationEntity);
        }

        /// <summary>
        /// Pairs each configured list column with a value repository chosen by field type and with
        /// the change-log column of the same field name. The change log is expected to already hold
        /// a column for every field, because DataBaseFieldName is read from that match.
        /// </summary>
        protected List<InitActionColumnProcessingItem> PrepareListDataColumns(ListDataInfo listData, ChangeLog changeLog)
        {
            var listValuesRepositoryFactory = new ListValuesRepositoryFactory(UnitOfWork);
            var columnsToProcess = new List<InitActionColumnProcessingItem>();
            foreach (var column in listData.Columns)
            {
                var repository = listValuesRepositoryFactory.GetRepository(column.FieldType);

                var changeLogColumn = changeLog.Columns.FirstOrDefault(c => c.FieldName == column.FieldName);
                var columnToProcess = new InitActionColumnProcessingItem()
                {
                    FieldType = column.FieldType,
                    FieldName = column.FieldName,
                    Repository = repository,
                    ChangeLogColumn = changeLogColumn,
                    DataBaseFieldName = changeLogColumn.GetDbFieldName()
                };

                columnsToProcess.Add(columnToProcess);
            }

            return columnsToProcess;
        }

        /// <summary>
        /// Builds the item query from an empty CAML string, with view fields limited to the
        /// configured columns plus the list's additional retrieve columns.
        /// </summary>
        protected string GetItemProcessingXML(ListDataInfo listData)
        {
            var cmalConfig = new CamlConfigurationModel { Caml = string.Empty };
            var initOptions = new InitActionCamlConfiguration(cmalConfig);
            var fieldsToRetrive = listData.Columns.Select(c => c.FieldName).ToList();
            fieldsToRetrive.AddRange(listData.AdditionalRetriveColumns);
            initOptions.SetViewFields(fieldsToRetrive.ToArray());

            return initOptions.GetXml();
        }

        /// <summary>
        /// Sets CanProcess on the items updater shared through the configuration, then returns a
        /// loader whose ProcessItems handler runs once per loaded batch. The processedCount
        /// variable is captured by the handler and grows across batches.
        /// </summary>
        protected ActionsBatchValueLoader GetItemsLoader(InitActionPopulateDataConfiguration configuration, ListDataInfo listData, ChangeLog changeLog, List<InitActionColumnProcessingItem> columnsToProcess, bool canProcessed, CalculationBatchListItemsParameters parameters)
        {
            var itemsUpdater = configuration.ItemsUpdater;
            var processingConfiguration = new ItemsProcessingConfiguration() { ChangeLog = changeLog, Items = columnsToProcess, Logger = Logger };
            itemsUpdater.CanProcess = canProcessed;
            var valueLoader = new ActionsBatchValueLoader(configuration.Context, parameters, Logger);

            int processedCount = 0;
            valueLoader.ProcessItems += (itemCol, values) =>
            {
                // Cancellation is checked before each batch is processed, so a cancelled run stops
                // between batches.
                CancellationToken.ThrowIfCancellationRequested();
                itemsUpdater.Process(processingConfiguration, itemCol, values);

                processedCount += itemCol.Count;
                itemsUpdater.NotifyCountOfProcessedItems?.Invoke(processedCount);

                // Applies only in forced-load mode, where SaveActionLastItemID is called for every
                // batch and must return true before postponing. For example, with
                // ItemsPostponeBatch 500 and batches of 200, the counts 200 and 400 continue, but
                // 600 throws NeedPostponeActionException. A setting of 0 never postpones.
                if (configuration.ForceLoad && SaveActionLastItemID(itemCol) && processedCount >= AppConfig.ItemsPostponeBatch && AppConfig.ItemsPostponeBatch > 0)
                {
                    throw new NeedPostponeActionException();
                }
            };
            return valueLoader;
        }

        /// <summary>
        /// Copies the change log's last-executed time into each reference, then saves once after
        /// the loop.
        /// </summary>
        protected void UpdateColumnsLastExecutedTime(InitActionPopulateDataConfiguration configuration, ChangeLog changeLog, List<ChangeLogColumnReference> references)
        {
            foreach (var columnReference in references)
            {
                columnReference.SetLastExecutedTimeFromChangeLog(changeLog);
            }
            UnitOfWork.Save();
        }

        /// <summary>
        /// In forced mode the position comes from the parameterless GetPosition. Otherwise paging
        /// resumes from the smallest item id among the columns' last saved values. For example, if
        /// columns were last saved at items 120 and 85, paging starts from 85, so the lagging
        /// column catches up while the other reprocesses items 85 to 120.
        /// </summary>
        protected ListItemCollectionPosition GetPosition(List<InitActionColumnProcessingItem> columns, int changeLogId, bool forceLoad)
        {
            ListItemCollectionPosition position = null;
            if (forceLoad)
            {
                position = this.GetPosition();
            }
            else
            {
                BaseListValue lastSavedItem;
                int? minLastSavedItemId = null;
                foreach (var column in columns)
                {
                    lastSavedItem = column.Repository.GetLastSavedValueByFieldName(changeLogId, column.DataBaseFieldName);
                    if (lastSavedItem == null)
                    {
                        // A column with no saved value discards any minimum found so far, so
                        // paging restarts from the first item.
                        minLastSavedItemId = null;
                        break;
                    }

                    minLastSavedItemId = minLastSavedItemId is null
                        ? lastSavedItem.ItemId
                        : Math.Min(minLastSavedItemId.Value, lastSavedItem.ItemId);
                }

                if (minLastSavedItemId != null)
                {
                    position = new ListItemCollectionPosition { PagingInfo = string.Format(Resources.UI_ItemCollectionPosition, minLastSavedItemId) };
                }
            }

            return position;
        }
    }
}
