/*
 * Runs one recalculation action. It first calls the repository to delete actions by the action's
 * hash, except this one, and then loads the configuration from the subclass. It may then refresh
 * the stored list values from the change log, run the subclass processing, record the execution
 * time, save, and finally purge stored values when nothing references the list any more.
 * Refreshing goes through ChangeLogManager: it yields batches of CAML views for changed items, and
 * each batch is loaded by ActionsBatchValueLoader. It also yields IDs whose stored values are
 * removed. Subclasses must return a configuration carrying a ChangeLog, a
 * ValueProviderConfiguration and a Logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Calculating;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Models;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.BatchValueLoaders;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.BatchValueLoaders.Parameters;
using zenririx.SPNotifications.Common.Extensions;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Factories;

using Microsoft.SharePoint.Client;
using zenririx.CSOM.Normalizers;
using zenririx.Common.Extensions;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Calculating
{
    public abstract partial class RecalculateBaseAction : BaseTransactionalAction
    {
        protected abstract void ProcessData(UnitOfWork unitOfWork, RecalculateActionConfiguration configuration, bool wasFailed);

        protected abstract RecalculateActionConfiguration GetConfiguration(UnitOfWork unitOfWork, DataAccess.Entities.Action action);

        protected abstract void SetLastExecutedTimeFromChangeLog(RecalculateActionConfiguration configuration);

        public override void DoInternalWork(UnitOfWork unitOfWork, DataAccess.Entities.Action action, bool wasFailed)
        {
            unitOfWork.ActionsRepository.DeleteAllActionsByHashExcept(action);

            var configuration = this.GetConfiguration(unitOfWork, action);
            // A null configuration ends the action before any validation, logging or save; only
            // the hash cleanup above has run by then.
            if (configuration == null)
            {
                return;
            }

            var configObject = configuration.GetConfiguration() as IInitCalculationInfo;
            if (configObject != null)
            {
                ActionsExecutionHelper.ThrowErrorIfActionCannotBeRecalculated(configObject);
            }

            // The configuration's logger replaces the action's logger, so later calls such as
            // UpdateListItem log through it.
            this.Logger = configuration.Logger;

            // Stored values are refreshed only when the last execution time is at or after the
            // change log's token ticks. For example, a last execution of 500 ticks against a token
            // of 400 refreshes, while a token of 600 skips straight to ProcessData.
            if (configuration.LastExecutedTime >= configuration.ChangeLog.GetTokenTicks())
            {
                this.UpdateDBValues(configuration, unitOfWork);
            }

            this.ProcessData(unitOfWork, configuration, wasFailed);

            // The new execution time is set before Save, so it is persisted together with the
            // processed data.
            this.SetLastExecutedTimeFromChangeLog(configuration);

            unitOfWork.Save();

            // This runs after Save and performs its own Save, so the purge is committed separately
            // from the main work.
            this.DeleteListValueOnChangeLogWithoutReferences(configuration.ChangeLog, unitOfWork);
        }

        protected void UpdateDBValues(RecalculateActionConfiguration configuration, UnitOfWork unitOfWork)
        {
            var changeLog = configuration.ChangeLog;
            var manager = new ChangeLogManager(changeLog, configuration.ValueProviderConfiguration.WebUrl, unitOfWork, this.Logger);
            // The manager reads the list changes and returns the items to load, the IDs to delete
            // and the new change token.
            var getChangeLogConfiguration = manager.GetCurrentConfiguration(configuration);

            var liveValuesFactory = new ListValuesRepositoryFactory(unitOfWork);

            if (getChangeLogConfiguration.HasItemsForRetreiving())
            {
                // The provider gets the new change token before loading, so the values built from
                // these batches carry it.
                configuration.ValueProviderConfiguration.ChangeToken = getChangeLogConfiguration.ChangeToken;

                UpdateDBValues(
                    configuration, 
                    unitOfWork, 
                    getChangeLogConfiguration.GetBatchEnumerator());
            }

            // Removed items are deleted from every list value repository, limited to rows of this
            // change log.
            if (getChangeLogConfiguration.IDsForDelete.Count > 0)
            {
                liveValuesFactory.GetAllRepositiries().ForEach(repository =>
                {
                    repository.RemoveRangeByIds(getChangeLogConfiguration.IDsForDelete.ToList(), changeLog.Id);
                });
            }

            // The change log is updated even when there was nothing to load or delete.
            manager.UpdateChangeLog(getChangeLogConfiguration);
        }

        protected void UpdateDBValues(RecalculateActionConfiguration configuration, UnitOfWork unitOfWork, System.Collections.Generic.IEnumerator<zenririx.SPApps.Common.CamlQuery.CAML.View> camlViewEnumerator)
        {
            var changeLog = configuration.ChangeLog;

            var parameters = new CalculationBatchListItemsParameters(
                changeLog.ListId, 
                null, 
                null, 
                configuration.ValueProviderConfiguration);

            // One client context serves every batch and is disposed after the last view.
            using (var context = this.GetClientContext(configuration.GetConfiguration()))
            {
                var loader = new ActionsBatchValueLoader(context, parameters, configuration.Logger);

                // The handler must be attached before the loop; each loaded batch of values is
                // passed to UpdateValues on the same unit of work.
                loader.ProcessItems +=
                (itemsCollection, values) =>
                {
                    this.UpdateValues(unitOfWork, values);
                };

                while (camlViewEnumerator.MoveNext())
                {
                    zenririx.SPApps.Common.CamlQuery.CAML.View view = camlViewEnumerator.Current;

                    // Each view's CAML replaces the loader's query before that batch is fetched
                    // and processed.
                    loader.Parameters.Xml = view.GetCAML();
                    loader.GetAndProcessValues();
                }
            }
        }

        private void DeleteListValueOnChangeLogWithoutReferences(ChangeLog changeLog, UnitOfWork unitOfWork)
        {
            // A reference counts only if its column's change log has the same list URL as this
            // one.
            bool existAnyReference = unitOfWork
                .ChangeLogRepository.GetChangeLogColumnRefs(changeLog)
                .Any(refColumn => refColumn.ChangeLogColumn.ChangeLog.ListUrl == changeLog.ListUrl);

            if (!existAnyReference)
            {
                // With no reference left, every list value repository drops all rows of this
                // change log.
                new ListValuesRepositoryFactory(unitOfWork).GetAllRepositiries().ForEach(lvRepo => lvRepo.RemoveRangeByChangeLogId(changeLog.Id));

                unitOfWork.Save();
            }
        }

        /// <summary>
        /// Builds the update values for one item from the configuration and, when a logger is set,
        /// logs an UpdateListItem event tagged with the item ID.
        /// </summary>
        protected IList<ListItemFormUpdateValue> UpdateListItem(ListItem item, UpdateItemConfiguration updateItemConfiguration)
        {
            var setter = new ListItemUpdater(item);
            var setResult = setter.BuildUpdateValues(updateItemConfiguration);

            if (this.Logger != null)
            {
                var info = this.Logger.GetLogInfo();
                info.Properties[zenririx.SPNotifications.Common.Logger.TelemetryContextKeys.ListItemId] = item.Id.ToString();
                this.Logger.LogEvent(zenririx.SPNotifications.Common.Logger.TelemetryEvents.UpdateListItem, info);
            }

            return setResult;
        }

        /// <summary>
        /// Captures each item's current value of the given field, keyed by the item object, so it
        /// can be compared or restored later.
        /// </summary>
        protected Dictionary<ListItem, object> GetOriginalItemsToPreparation(ListItemCollection collection, string fieldName)
        {
            var result = new Dictionary<ListItem, object>();
            foreach (ListItem item in collection)
            {
                result.Add(item, item[fieldName]);
            }

            return result;
        }
    }
}
