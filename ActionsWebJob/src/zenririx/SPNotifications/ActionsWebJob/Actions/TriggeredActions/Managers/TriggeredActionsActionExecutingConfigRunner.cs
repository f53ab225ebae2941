/*
 * Runs triggered actions on one target list for the items listed in a version-changes map. The
 * runner builds a CAML configuration limited to the map's item IDs and to the list fields the
 * actions use. It then creates a batch value loader for the list and passes both to a
 * TriggeredActionsExecutor. Each time the loader reports a processed item, that item's new version
 * value from the map is written through the unit of work and saved at once. The constructor
 * arguments are kept in readonly fields that all of these steps share.
 */
using Microsoft.SharePoint.Client;
using zenririx.Common.ServiceData.Calculations;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.CamlQuery.CAML;
using zenririx.SPApps.Common.CamlQuery.Configurations;
using zenririx.SPApps.Common.CamlQuery.Managers;
using zenririx.SPApps.Common.CamlQuery.Models;
using zenririx.SPApps.Common.CamlQuery.Views;
using zenririx.SPApps.Common.ServerActions;
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPApps.Common.ServerAPI.Connectors;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.ActionsWebJob.Actions.TriggeredActions.CAML;
using zenririx.SPNotifications.Common.Connectors;
using zenririx.SPNotifications.Common.Database;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.Common.TriggeringActions;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;
using zenririx.SPNotifications.DataAccess.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.TriggeredActions.Managers
{
    using CalculatedExpression = zenririx.Common.ServiceData.Calculations.CalculatedExpression; // the namespace of ExpressionAcceleratorType (009)
    public partial class TriggeredActionsActionExecutingConfigRunner : GenericActionExecutingConfigRunner<TriggeredActionExecutingConfigurations>
    {
        /// <summary>
        /// The list whose items are processed; it is returned as the triggering list ID and is also
        /// given to the version handler and the telemetry properties.
        /// </summary>
        private readonly Guid _targetListId;

        /// <summary>
        /// Each run info contributes its ActionsTree; all of them are flattened to choose view
        /// fields and are passed to the executor as an array.
        /// </summary>
        private readonly List<TriggeredActionRunInfo> _triggeredActionsRunInfo;

        /// <summary>
        /// Keyed by list item ID: the keys decide which items the CAML query includes, and the
        /// values supply the version record saved after each item.
        /// </summary>
        private readonly VersionChangesMap _versionsMap;

        private readonly UnitOfWork _unitOfwork;

        public TriggeredActionsActionExecutingConfigRunner(List<TriggeredActionRunInfo> triggeredActionsRunInfo, VersionChangesMap versionsMap,
                        ActionExecutingConfigRunnerConfiguration actionExecutionConfigRunnerConfiguration, Guid targetListId, UnitOfWork unitOfwork) : base(actionExecutionConfigRunnerConfiguration)
        {
            _unitOfwork = unitOfwork;
            _targetListId = targetListId;
            _triggeredActionsRunInfo = triggeredActionsRunInfo;
            _versionsMap = versionsMap;
        }

        protected override CalculatedExpression.ExpressionAcceleratorType AcceleratorsToUseIn => CalculatedExpression.ExpressionAcceleratorType.List;

        protected override Task<Guid> GetTriggeringActionListIdAsync(ClientContext clientContext)
        {
            // The list ID is fixed at construction, so no lookup is needed and an already
            // completed task is returned.
            return Task.FromResult(_targetListId);
        }

        private TriggeringActionCamlConfiguration GetTriggeredActionsCamlConfiguration(List<Field> listFields)
        {
            // The CAML starts empty; item filtering and view fields are added below instead of
            // being parsed from existing CAML.
            var camlConfigurationModel = new CamlConfigurationModel { Caml = string.Empty };
            var camlConfiguration = new TriggeredActionCamlConfiguration(camlConfigurationModel);

            // For example, a map with keys 4 and 9 limits the query to items 4 and 9.
            var itemsIdsToProcess = _versionsMap.Keys.ToList();
            camlConfiguration.EnsureItemsToProcess(itemsIdsToProcess);

            // Actions from every run info are combined so that fields used by any of them are
            // retrieved.
            var actionsData = _triggeredActionsRunInfo.SelectMany(mapElement => mapElement.ActionsTree).ToList();

            var listFieldsToRetrive = GetListFieldsUsedInAtions(actionsData, listFields);

            camlConfiguration.SetViewFields(listFieldsToRetrive);
            return camlConfiguration;
        }

        protected override async Task<bool> CreateActionsExecutorAndRunAsync(PlaceHoldersContextsProvider placeholdersProvider, ExecutionContext executionContext,
                                                                            List<Field> listFields)
        {
            // The same loader is passed both to the executor's constructor and to
            // ExecuteActionsAsync, so it is created first.
            var valuesLoader =  await GetValuesLoaderAsync(executionContext.ClientContext);

            var actionsExecutor = new TriggeredActionsExecutor(valuesLoader, _triggeredActionsRunInfo.ToArray(), placeholdersProvider,
                                                                            ColumnDataRetriversProvider, new ConnectorDataProvider(), new TimeZoneProvider(executionContext.ClientContext));
            actionsExecutor.ExecutionContext = executionContext;
            actionsExecutor.ListItemVersionHandler = new ListItemVersionHandler(_targetListId);

            var triggeredActionViews = GetTriggeredActionsCamlConfiguration(listFields).GetBatchEnumerator();
            var actionsExecuted = await actionsExecutor.ExecuteActionsAsync(valuesLoader, triggeredActionViews, listFields);
            // The result is exactly actionsExecuted; false means the executor reported that the
            // actions did not run.
            if (!actionsExecuted) return false;
            return true;
        }

        private async Task<TriggeredActionsBatchValueLoader> GetValuesLoaderAsync(ClientContext context)
        {
            // The loader receives the same versions map that drives the CAML filter and the
            // version saving.
            var parameters = new TriggeredActionsBatchListItemsParameters { Xml = null, VersionsMap = _versionsMap };
            var triggeredActionListId = await GetTriggeringActionListIdAsync(context);
            parameters.ListId = triggeredActionListId;
            var valuesLoader = new TriggeredActionsBatchValueLoader(context, parameters, Logger);
            // Subscribing here ties version persistence to each item the loader processes, so
            // versions are stored one item at a time rather than once at the end.
            valuesLoader.OnItemProcessed += SaveActionListItemVersion;
            return valuesLoader;
        }

        private void SaveActionListItemVersion(ListItem item)
        {
            // An item that is missing from the map has no version to store, so it is reported to
            // telemetry together with the list and item IDs.
            if (_versionsMap.TryGetValue(item.Id, out var itemVersionChanges))
            {
                var listItemVersionValue = itemVersionChanges.ItemVersionDBValueToUpdate;
                _unitOfwork.ListItemVersionValuesRepository.AddOrUpdate(listItemVersionValue);
                // Saving inside the handler commits each item's version as soon as that item is
                // processed.
                _unitOfwork.Save();
            }
            else
            {
                TelemetryLogger.TrackException(@"There is no `ItemVersionChanges` associated with the {_targetListId} change log and with item {item.Id} 
                                                  in order to save its new last version", new Dictionary<string, string> { { "Method", "TriggeredActionsActionExecutingConfigRunner.SaveActionListItemVersion" },
                                                                                    { "TargetListId", _targetListId.ToString() }, { "ActionListItemId", item.Id.ToString() } });
            }
        }
    }
}
