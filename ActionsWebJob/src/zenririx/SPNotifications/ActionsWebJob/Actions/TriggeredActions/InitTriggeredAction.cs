/*
 * Prepares a triggered action for its first run. Unless the trigger is manual, it attaches a
 * change log for the target list, stores every item's current version as a baseline, and
 * subscribes to list notifications. A change log is reused from another triggered action when one
 * is found and created otherwise. ExecutionsManager later reads the stored versions as each item's
 * previous version, and the webhook definition ties the subscription to the action's lock key.
 */
namespace zenririx.SPNotifications.ActionsWebJob.Actions.TriggeredActions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using zenririx.Common.ServiceData.Calculations;
    using zenririx.Common.ServiceData.TriggeringActions.TriggeredActions;
    using zenririx.CSOM.DataProviders;
    using zenririx.SPApps.Common.CamlQuery.Models;
    using zenririx.SPApps.Common.ServerUtilities.Exceptions;
    using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Calculating;
    using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.ValueProviders;
    using zenririx.SPNotifications.Common.Providers;
    using zenririx.SPNotifications.Common.Subscriptions;
    using zenririx.SPNotifications.Common.TriggeringActions;
    using zenririx.SPNotifications.Common.TriggeringActions.Logger.TriggeredActions;
    using zenririx.SPNotifications.DataAccess;
    using zenririx.SPNotifications.DataAccess.Entities;
    using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;
    using zenririx.SPNotifications.DataAccess.Repositories.ListValues;
    using Action = zenririx.SPNotifications.DataAccess.Entities.Action;

    public class InitTriggeredAction : BaseInitAction<TriggeredAction>
    {
        public override void ProcessData(TriggeredAction triggeredActionConfig, UnitOfWork unitOfWork, Action action, bool wasFailed)
        {
            // A new logger per run ties every event to this configuration and action.
            this.Logger = new TriggeredActionsLogger(triggeredActionConfig, action, this.GetActionName());

            this.Logger.LogEvent("Initialization...");

            // Manual triggers get no change log, baseline or subscription, so only the start and
            // finish are logged.
            if (triggeredActionConfig.Trigger != TriggerType.Manual)
            {
                using (var clientContext = this.GetClientContext(triggeredActionConfig))
                {
                    this.PrepareChangeLog(triggeredActionConfig, clientContext, unitOfWork);
                    this.ProcessValues(triggeredActionConfig, wasFailed, clientContext, unitOfWork);
                }
                
                // The subscription is keyed by the first lock's key, and First throws if the
                // action holds no locks. Subscribing runs after the client context is disposed and
                // is not passed it.
                string actionId = action.Locks.First().Key.ToString();
                this.Subscribe(triggeredActionConfig, actionId);
            }

            this.Logger.LogEvent("Initialization has been finished successfully!");
        }

        protected override TriggeredAction LoadCalculationEntity(UnitOfWork unitOfWork, Action action)
        {
            return unitOfWork.TriggeredActionActionsRepository.GetTriggeredActionByActionId(action.Id);
        }

        private void ValidateVersioning(Guid listId, Microsoft.SharePoint.Client.ClientContext clientContext)
        {
            if (!new ListDataProvider(listId, clientContext).IsVersioningEnabled())
            {
                throw new ListItemVersioningException("List doesn't support versioning.");
            }
        }

        private void PrepareChangeLog(TriggeredAction triggeredAction, Microsoft.SharePoint.Client.ClientContext clientContext, UnitOfWork unitOfWork)
        {
            // A new change log is needed when there is none, or when both the list ID and the list
            // URL differ from the current log's, with the URL compared ignoring case. A change in
            // only one of them keeps the current log.
            bool shouldUpdate = triggeredAction.ChangeLog == null;
            if (triggeredAction.ChangeLog != null &&
                triggeredAction.TargetListId != triggeredAction.ChangeLog.ListId &&
                !string.Equals(triggeredAction.TargetListUrl, triggeredAction.ChangeLog.ListUrl, StringComparison.OrdinalIgnoreCase))
            {
                // The old log is removed only when HasAnyTAReferenceCurrentChangeLog returns
                // false, and Save persists that before the lookup below.
                if (!unitOfWork.TriggeredActionsRepository.HasAnyTAReferenceCurrentChangeLog(triggeredAction))
                {
                    unitOfWork.ChangeLogRepository.Delete(triggeredAction.ChangeLog);
                }

                unitOfWork.Save();
                shouldUpdate = true;
            }

            if (shouldUpdate)
            {
                // Creation through ChangeLogSynchronizer happens only when no other triggered
                // action's change log is found.
                var existingChangeLog = unitOfWork.TriggeredActionsRepository.GetAnyTAChangeLogExceptCurrent(triggeredAction);
                if (existingChangeLog == null)
                {
                    var changeLogProvider = new ChangeLogSynchronizer(unitOfWork, clientContext);
                    existingChangeLog = changeLogProvider.AddChangeLog(new ListDataInfo
                    {
                        ListId = triggeredAction.TargetListId,
                        TenantId = triggeredAction.TenantId,
                        ListUrl = triggeredAction.TargetListUrl,
                        WebUrl = triggeredAction.WebUrl,
                    });
                }

                triggeredAction.ChangeLog = existingChangeLog;
                unitOfWork.Save();
            }
        }

        private void ProcessValues(TriggeredAction triggeredAction, bool wasFailed, Microsoft.SharePoint.Client.ClientContext clientContext, UnitOfWork unitOfWork)
        {
            // Only a trigger of exactly Created or exactly Moderated skips the baseline. Others
            // need stored versions to compare with, and ValidateVersioning throws
            // ListItemVersioningException when the list has no versioning.
            if (triggeredAction.Trigger != TriggerType.Created &&
                triggeredAction.Trigger != TriggerType.Moderated)
            {
                this.ValidateVersioning(triggeredAction.TargetListId, clientContext);
                var listValueRepository = unitOfWork.ListItemVersionValuesRepository;

                // The query carries no CAML of its own, unlike the ID-filtered batches of
                // ExecutionsManager; only the version fields are set.
                var camlConfigurationModel = new CamlConfigurationModel
                {
                    Caml = string.Empty
                };
                var camlConfiguration = new TriggeringActionCamlConfiguration(camlConfigurationModel);
                
                camlConfiguration.SetViewFields(ListItemVersionReader.VersionFields);

                var valueProviderConfiguration = new ItemVersionValueProviderConfiguration
                {
                    ChangeLog = triggeredAction.ChangeLog,
                    ListUrl = triggeredAction.TargetListUrl,
                    TenantId = triggeredAction.TenantId,
                    ListId = triggeredAction.TargetListId,
                };

                // GetPosition gives the loader its starting position, and the handler passes each
                // batch's first argument to SaveActionLastItemID before storing anything from it.
                var position = this.GetPosition();
                var batchParameters = new ItemVersionBatchParameters(
                    triggeredAction.TargetListId,
                    camlConfiguration.GetXml(),
                    position,
                    valueProviderConfiguration);
                var entityRetriever = new ListItemVersionLoader(clientContext, batchParameters, this.Logger);
                var infoModel = InfoModel.FromJson(triggeredAction.Info);

                // Calculating list items
                entityRetriever.ProcessItems += (_, valuesToProcess) =>
                    {
                        SaveActionLastItemID(_);

                        for (int index = 0; index <= valuesToProcess.Count() - 1; index++)
                        {
                            DataAccess.Entities.ListItemVersionValue currentValue = valuesToProcess.ElementAt(index);

                            // On a retry after failure, versions above the smaller of
                            // ProcessingFromVersion and ProcessingToVersion are skipped. With 1536
                            // and 1024 the limit is 1024, so 1024 is stored and 2048 is not.
                            if (wasFailed && currentValue.VersionId > Math.Min(
                                    infoModel.ProcessingFromVersion,
                                    infoModel.ProcessingToVersion))
                            {
                                continue;
                            }

                            listValueRepository.AddOrUpdate(currentValue);
                        }
                    };

                entityRetriever.GetAndProcessValues();
            }
        }

        private void Subscribe(DataAccess.Entities.TriggeringActions.TriggeredActions.TriggeredAction triggeredAction, string actionId)
        {
            var subscriptionManager = new SubscriptionManager(triggeredAction, triggeredAction.TargetListId);
            subscriptionManager.Subscribe(triggeredAction.ChangeLog, actionId);

            // Records the action ID, action type, triggered action and expiry as a webhook
            // definition and saves it at once.
            var expirationDate = WebHooksSubscriber.GenerateExpirationDate();
            this.UnitOfWork.WebHookActionDefinitionRepository.AddOrUpdate(actionId, ActionType.WebHookActionTriggeredAction, triggeredAction.Id, expirationDate);
            this.UnitOfWork.Save();
        }
    }
}
