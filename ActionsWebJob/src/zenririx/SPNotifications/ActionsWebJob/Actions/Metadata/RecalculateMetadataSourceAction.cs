/*
 * Copies changed source column values onto the target list items that link to them.
 * GetConfiguration points the run at the source change log and the source reference's last
 * executed time. ProcessData reads the source values updated since then and finds target items
 * whose stored lookup parent id matches a changed source item. It then builds a CAML filter over
 * those target item ids and loads the matching items in batches. For each batch, GetItemDictionary
 * pairs every item with its new value, and UpdateItems writes them.
 * SetLastExecutedTimeFromChangeLog moves the time forward on the source reference.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using zenririx.Common.ServiceData.Calculations;

using zenririx.SPApps.Common.CamlQuery;
using zenririx.SPApps.Common.CamlQuery.CAML;
using zenririx.SPApps.Common.CamlQuery.Models;
using zenririx.SPApps.Common.ServerAPI;
using zenririx.SPApps.Common.ServerUtilities.Extensions;

using zenririx.SPNotifications.ActionsWebJob.Actions.Calculating;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.BatchValueLoaders;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.BatchValueLoaders.Parameters;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.CAML;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.ValueProviders;

using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance;
using zenririx.SPNotifications.DataAccess.Factories;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Metadata
{
    public class RecalculateMetadataSourceAction : BaseRecalculateMetadataAction
    {
        protected override void ProcessData(UnitOfWork unitOfWork, RecalculateActionConfiguration configuration, bool wasFailed)
        {
            // The cast relies on the configuration built by GetConfiguration below.
            var md = ((MetadataInheritanceConfiguration)configuration).GetMetadataInheritance();

            var targetChangeLogColumnId = md.TargetChangeLogColumnRef.ChangeLogColumn.GetDbFieldName();
            
            // The repository is chosen by the source column type, and the values are limited to
            // this change log and to changes after the source reference's last executed time.
            var repos = new ListValuesRepositoryFactory(unitOfWork).GetRepository(md.SourceColumnType);
            var values = repos.GetUpdatedValues(md.SourceColumnName, configuration.ChangeLog.Id, md.SourceChangeLogColumnRef.LastExecutedTime);

            // Item ids of changed source items become the parent ids searched for among target
            // lookup values.
            var parentIds = values.Select(x => x.ItemId).ToArray();
            var changeLogId = md.TargetChangeLogColumnRef.GetChangeLogId();

            var lookupValues = unitOfWork.LookupListValuesRepository.GetItemsValuesByParentIds(parentIds, changeLogId, targetChangeLogColumnId);

            // When no target item links to a changed source item, the method returns before
            // opening a client context.
            if (!lookupValues.Any())
            {
                return;
            }

            // The CAML starts empty; the filter comes from the target item ids added below, and
            // only the target column is requested.
            var config = new ChangeLogConfiguration(new CamlConfigurationModel {Caml = string.Empty});
            config.SetViewFields(new[] { md.TargetColumnName });

            lookupValues.ToList().ForEach(x => config.AddValue(x.ItemId));
            var logInfo = configuration.Logger.GetLogInfo();

            using (var ctx = GetClientContext(md))
            {
                // The single column pairs the target column name with the source column type.
                var processConfiguration = new ValueProviderConfiguration
                {
                    ListId = configuration.ChangeLog.ListId,
                    TenantId = configuration.ChangeLog.TenantId,
                    ListUrl = md.TargetListUrl,
                    ChangeLogColumns = new List<ChangeLogColumn> { new ChangeLogColumn { FieldName = md.TargetColumnName, FieldType = md.SourceColumnType } }
                };
                var parameters = new CalculationBatchListItemsParameters(md.TargetListId, null, null, processConfiguration) { PopulateValues = false };
                var loader = new ActionsBatchValueLoader(ctx, parameters, configuration.Logger);
                // Runs once per loaded batch of target items.
                loader.ProcessItems += (items, data) =>
                {
                    var itemByChangeLogId = GetItemDictionary(items, lookupValues, values);

                    UpdateItems(unitOfWork, md, itemByChangeLogId, configuration);
                };

                // Each view's CAML replaces the loader's query before that batch is loaded.
                var enumerator = config.GetBatchEnumerator();
                while (enumerator.MoveNext())
                {
                    var view = enumerator.Current;

                    loader.Parameters.Xml = view.GetCAML();

                    loader.GetAndProcessValues();
                }
            }
        }

        /// <summary>
        /// For each item, finds the lookup value with the same item id, then the source value whose
        /// item id equals that lookup's parent id. For example, target item 7 with parent id 3,
        /// where source item 3 holds raw value "X", maps to "X". If the source value is missing or
        /// marked for delete, the item maps to null.
        /// </summary>
        private Dictionary<Microsoft.SharePoint.Client.ListItem, object> GetItemDictionary(Microsoft.SharePoint.Client.ListItemCollection items, IEnumerable<LookupListValue> lookupValues, IEnumerable<BaseListValue> sourceValues)
        {
            var itemByValueId = new Dictionary<Microsoft.SharePoint.Client.ListItem, object>();

            foreach (var item in items)
            {
                var lookupValue = lookupValues.FirstOrDefault(x => item.Id == x.ItemId);
                var sourceValue = sourceValues.FirstOrDefault(x => lookupValue != null && x.ItemId == lookupValue.ParentId);

                var newValue = sourceValue != null && !sourceValue.MarkedForDelete ? sourceValue.RawValue : null;
                itemByValueId.Add(item, newValue);
            }

            return itemByValueId;
        }

        /// <summary>
        /// Returns null when the base configuration is not a MetadataInheritanceConfiguration.
        /// </summary>
        protected override RecalculateActionConfiguration GetConfiguration(UnitOfWork unitOfWork, DataAccess.Entities.Action action)
        {
            var config = base.GetConfiguration(unitOfWork, action) as MetadataInheritanceConfiguration;
            if (config == null)
            {
                return null;
            }

            var md = config.GetMetadataInheritance();
            var changeLogId = md.SourceChangeLogColumnRef.GetChangeLogId();
            var changeLog = unitOfWork.ChangeLogRepository.GetByID(changeLogId);

            // Columns and list URL come from the source change log, not the target.
            config.ValueProviderConfiguration.ChangeLogColumns = changeLog.Columns;
            config.ValueProviderConfiguration.ListUrl = md.SourceListUrl;

            config.LastExecutedTime = md.SourceChangeLogColumnRef.LastExecutedTime;

            config.ChangeLog = changeLog;
            config.LastExecutedTime = md.SourceChangeLogColumnRef.LastExecutedTime;

            return config;
        }

        /// <summary>
        /// Copies the time from the loaded source change log onto the source column reference.
        /// </summary>
        protected override void SetLastExecutedTimeFromChangeLog(RecalculateActionConfiguration configuration)
        {
            var entity = ((MetadataInheritanceConfiguration)configuration).GetMetadataInheritance();

            entity.SourceChangeLogColumnRef.SetLastExecutedTimeFromChangeLog(configuration.ChangeLog);
        }
    }
}
