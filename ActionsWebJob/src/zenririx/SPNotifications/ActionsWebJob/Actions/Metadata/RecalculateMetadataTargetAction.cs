/*
 * Recalculates inherited metadata on target items. It reads the lookup values in the target change
 * log that were updated since the target column reference's last run. For a manual relationship it
 * can first refresh those values from the target list and read them again. It then loads the
 * parent values from the source column's repository and queries the changed target items in CAML
 * batches. Each batch loaded by ActionsBatchValueLoader is paired with parent raw values and
 * handed to UpdateItems. ProcessData reads configuration.ChangeLog, which GetConfiguration fills
 * from the target change log.
 */
using Microsoft.SharePoint.Client;
using zenririx.Common.ServiceData.Calculations;
using zenririx.Common.ServiceData.SPGeneric;
using zenririx.SPApps.Common.CamlQuery;
using zenririx.SPApps.Common.CamlQuery.CAML;
using zenririx.SPApps.Common.CamlQuery.Common;
using zenririx.SPApps.Common.CamlQuery.Filters;
using zenririx.SPApps.Common.CamlQuery.Models;
using zenririx.SPApps.Common.CamlQuery.Queries;
using zenririx.SPNotifications.ActionsWebJob.Actions.Calculating;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.BatchValueLoaders;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.BatchValueLoaders.Parameters;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.CAML;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.ChangeLogs;
using zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance;
using zenririx.SPNotifications.DataAccess.Entities.Workflows;
using zenririx.SPNotifications.DataAccess.Factories;
using zenririx.SPNotifications.DataAccess.Repositories.ListValues;
using System;
using System.Collections.Generic;
using System.Linq;
using static System.String;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Metadata
{
    public class RecalculateMetadataTargetAction : BaseRecalculateMetadataAction
    {
        public RecalculateMetadataTargetAction()
        {

        }

        /// <summary>
        /// The configuration must be a MetadataInheritanceConfiguration, otherwise the cast throws
        /// InvalidCastException. Nothing is queried or written when no lookup values changed after
        /// the target reference's LastExecutedTime.
        /// </summary>
        protected override void ProcessData(UnitOfWork unitOfWork, RecalculateActionConfiguration configuration, bool wasFailed)
        {
            var metadataInheritanceConfiguration = ((MetadataInheritanceConfiguration)configuration).GetMetadataInheritance();
            var targetConfig = metadataInheritanceConfiguration.TargetChangeLogColumnRef;
            var fieldName = targetConfig.ChangeLogColumn.GetDbFieldName();

            var lookupListValues = unitOfWork.LookupListValuesRepository
                .GetUpdatedValues(fieldName, configuration.ChangeLog.Id, targetConfig.LastExecutedTime)
                .Cast<LookupListValue>();
            // When UpdateTargetAssignedValues has written new values to the database, the changed
            // lookup values are read again, so the later steps work on the refreshed rows.
            if (UpdateTargetAssignedValues(lookupListValues, configuration, unitOfWork))
                lookupListValues = unitOfWork.LookupListValuesRepository
                .GetUpdatedValues(fieldName, configuration.ChangeLog.Id, targetConfig.LastExecutedTime)
                .Cast<LookupListValue>();

            if (lookupListValues.Any())
            {
                // Only non-null, non-zero ParentId values become parent ids, so ParentIds null, 0
                // and 7 give [7]. Values without a parent are still queried below.
                var lookupIds = lookupListValues
                            .Where(lv => (lv.ParentId ?? 0) != 0)
                            .Select(lv => lv.ParentId.Value).ToArray();

                var sourceItemsIds = metadataInheritanceConfiguration.SourceChangeLogColumnRef.GetChangeLogId();
                // The repository is chosen by the source column's type, so parent values are read
                // from the store that matches that type.
                var repository = new ListValuesRepositoryFactory(unitOfWork)
                    .GetRepository(metadataInheritanceConfiguration.SourceColumnType);
                var sourceValues = repository.GetValues(lookupIds, sourceItemsIds,
                                            metadataInheritanceConfiguration.SourceColumnName);

                // The view returns only the target column; the filter comes from the item ids
                // added below.
                var int32Model = new CamlConfigurationModel
                {
                    Caml = string.Empty // Empty CAML, it will be generated later
                };
                var camlConfiguration = new ChangeLogConfiguration(int32Model);
                camlConfiguration.SetViewFields(new[]
                {
                    metadataInheritanceConfiguration.TargetColumnName
                });

                lookupListValues
                    .ToList()
                    .ForEach(lv => GetValueFromSource(lv.ParentId, sourceValues));
                // Each changed target item id becomes a filter value, so only those list items are
                // fetched.
                lookupListValues.ToList().ForEach(lv => camlConfiguration.AddValue(lv.ItemId));

                var telemetryInfo = configuration.Logger.GetLogInfo();
                using (var cc = GetClientContext(metadataInheritanceConfiguration))
                {
                    var listItemParameters = new CalculationBatchListItemsParameters(metadataInheritanceConfiguration.TargetListId,
                        null, null, configuration.ValueProviderConfiguration)
                    {
                        PopulateValues = false // We dont want to populate the LookupListValues and UserListValues
                    };
                    var loader = new ActionsBatchValueLoader(cc, listItemParameters, configuration.Logger);
                    // The handler runs for every batch the loader fetches. It maps each fetched
                    // item to its parent's value and passes the map to UpdateItems. It is attached
                    // before any GetAndProcessValues call so that no batch is missed.
                    loader.ProcessItems += (items, values) => UpdateItems(unitOfWork, metadataInheritanceConfiguration, ProcessItemsSingleThread(items, lookupListValues, sourceValues), configuration);

                    // The metadataInheritanceConfiguration contains one calculation value (the condition for the
                    // calculation) but we need the one for the target item, and the lookupListValue is that value
                    configuration.ValueProviderConfiguration.ChangeLogColumns = new List<ChangeLogColumn>
                    {
                        new ChangeLogColumn
                        {
                            // The target field takes the source column's type because the values
                            // written into it are source raw values.
                            FieldName = metadataInheritanceConfiguration.TargetColumnName,
                            FieldType = metadataInheritanceConfiguration.SourceColumnType
                        }
                    };
                    // The same loader and client context serve every batch; only the query XML
                    // changes between calls.
                    var viewEnumerator = camlConfiguration.GetBatchEnumerator();
                    {
                        while (viewEnumerator.MoveNext())
                        {
                            var currentView = viewEnumerator.Current;
                            // Setting the query to get the target's metadatainheritance listItems
                            loader.Parameters.Xml = currentView.GetCAML();
                            loader.GetAndProcessValues();
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Returns true only when the relationship is Manual, at least one lookup value is not
        /// marked for delete and yields a non-empty id, and UpdateDBValues was called with views
        /// over the target list's lookup column. Otherwise the database is untouched and
        /// ProcessData keeps its first read.
        /// </summary>
        private bool UpdateTargetAssignedValues(IEnumerable<LookupListValue> lookupListValues, RecalculateActionConfiguration configuration, UnitOfWork unitOfWork)
        {
            var updatedTarget = false;

            var metadataInheritanceConfig = ((MetadataInheritanceConfiguration)configuration).GetMetadataInheritance();
            if (lookupListValues.Any() && metadataInheritanceConfig.Relationship == RelationshipMode.Manual)
            {
                var lookupListValuesToLook = lookupListValues.Where(lv => !lv.MarkedForDelete).ToList();
                if (lookupListValuesToLook.Any())
                {
                    var model = new CamlConfigurationModel
                    {
                        Caml = string.Empty,
                        LookupName = metadataInheritanceConfig.TargetLookupColumnName
                    };

                    var camlQueryBuilder = new BatchedCamlQueryConfiguration(model, metadataInheritanceConfig.TargetListUrl);
                    foreach (var lookupValue in lookupListValuesToLook)
                    {
                        // Values whose raw value leaves an empty id are skipped; if all are
                        // skipped, the builder has no values and false is returned.
                        var idValue = LookupItemsSynchronizer.StripLeadingPath(lookupValue.RawValue);
                        if (!IsNullOrEmpty(idValue))
                        {
                            camlQueryBuilder.AddValue(idValue);
                        }
                    }

                    if (camlQueryBuilder.GetValues().Any())
                    {
                        UpdateDBValues(configuration, unitOfWork, camlQueryBuilder.CreateViews());
                        updatedTarget = true;
                    }
                }
            }

            return updatedTarget;
        }

        /// <summary>
        /// For each fetched item, finds the lookup value with the same ItemId, then the source
        /// value whose ItemId equals that lookup's ParentId. The item maps to that RawValue, or to
        /// null when no source value is found or it is marked for delete. Example: item 12 with
        /// ParentId 7 and source value 7 holding "X" maps to "X". First throws
        /// InvalidOperationException if a fetched item has no lookup value.
        /// </summary>
        private Dictionary<ListItem, object> ProcessItemsSingleThread(ListItemCollection items,
                    IEnumerable<LookupListValue> lookupListValues,
                    IEnumerable<BaseListValue> values)
        {
            var itemsDictionary = new Dictionary<ListItem, object>();
            foreach (var item in items)
            {
                //Id in LookupListValue keeps the target.Id field
                //the same in LookupValueId is in ListItem from BatchValueLoader
                var lookupListValue = lookupListValues.First(lv => lv.ItemId == item.Id);
                // Value keeps the value in target field 
                var value = values.FirstOrDefault(v => v.ItemId == lookupListValue.ParentId);
                var valueToSet = value != null && !value.MarkedForDelete ? value.RawValue : null;
                itemsDictionary.Add(item, valueToSet);
            }

            return itemsDictionary;
        }

        /// <summary>
        /// Returns null when the base configuration is not a MetadataInheritanceConfiguration.
        /// Otherwise it loads the change log named by the target reference and copies its columns,
        /// the target list URL and the target reference's LastExecutedTime onto the configuration.
        /// </summary>
        protected override RecalculateActionConfiguration GetConfiguration(UnitOfWork unitOfWork,
            DataAccess.Entities.Action action)
        {
            if (!(base.GetConfiguration(unitOfWork, action) is MetadataInheritanceConfiguration configuration))
            {
                return null;
            }

            var metadataConfiguration = configuration.GetMetadataInheritance();

            var changeLogId = metadataConfiguration.TargetChangeLogColumnRef.GetChangeLogId();
            var changeLog = unitOfWork.ChangeLogRepository.GetByID(changeLogId);
            configuration.ValueProviderConfiguration.ChangeLogColumns = changeLog.Columns;
            configuration.ValueProviderConfiguration.ListUrl = metadataConfiguration.TargetListUrl;
            configuration.ChangeLog = changeLog;
            configuration.LastExecutedTime = metadataConfiguration.TargetChangeLogColumnRef.LastExecutedTime;
            return configuration;            
        }

        /// <summary>
        /// Moves the target reference's last executed time forward from the change log;
        /// GetUpdatedValues uses that time as its lower bound on the next run.
        /// </summary>
        protected override void SetLastExecutedTimeFromChangeLog(RecalculateActionConfiguration configuration)
        {
            var metadataConfiguration = ((MetadataInheritanceConfiguration)configuration).GetMetadataInheritance();
            metadataConfiguration.TargetChangeLogColumnRef.SetLastExecutedTimeFromChangeLog(configuration.ChangeLog);
        }
    }
}
