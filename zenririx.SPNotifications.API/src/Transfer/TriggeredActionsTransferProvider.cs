/*
 * Transfers triggered-action configurations between sites by extending the generic
 * triggering-action provider. GetTransfers and ProvisionEntities store the transfer container in a
 * field that IsMigrating reads, so the migration branches in CreateFromEntity, CreateFromModel and
 * UpdateEntitySync depend on one of those two calls having run first on the same instance. On
 * export, a migration copies the source reference id and HTTP trigger API key into the model. On
 * import, new entities get a fresh reference id and key unless a migration carries the old values
 * over through KeepPublishedUrl. Child executing configurations, those with a parent action id,
 * are dropped on both export and import.
 */
using zenririx.Common.ServiceData.BA.SiteTransfer;
using zenririx.Common.ServiceData.TriggeringActions.TriggeredActions;
using zenririx.SPApps.Common.ServerUtilities.Cryptography;
using zenririx.SPApps.Common.ServerUtilities.Utilities;
using zenririx.SPNotifications.API.Configuration.TriggeringConfigurations;
using zenririx.SPNotifications.API.Transfer.Models;
using zenririx.SPNotifications.Common.Messages;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions.DataJson;
using zenririx.SPNotifications.DataAccess.Repositories.Configurations;
using zenririx.SPNotifications.WebJob.QueueMessages;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zenririx.SPNotifications.API.Transfer
{
    internal class TriggeredActionsTransferProvider : GenericTriggeringActionsTransferProvider<TriggeredAction, TriggeredActionExecutingConfigurations, TriggeredActionTransfer, TriggeredActionDTO, NotificationsQueueMessage>
    {
        private TransferContainerModel _transferContainer;
        /// <summary>
        /// This is false while no container has been stored, so the migration-only fields are then
        /// neither exported nor applied.
        /// </summary>
        private bool IsMigrating => _transferContainer != null && _transferContainer.IsMigration;

        public override List<BaseTransferModel> GetTransfers(UnitOfWork unitOfWork, TransferContainerModel container)
        {
            // The container is stored before calling the base so that any CreateFromEntity call
            // made during export sees the migration flag.
            _transferContainer = container;

            return base.GetTransfers(unitOfWork, container);
        }

        protected override void ProvisionEntities(List<TriggeredActionTransfer> models, TransferContainerModel container, UnitOfWork unitOfWork)
        {
            _transferContainer = container;
            base.ProvisionEntities(models, container, unitOfWork);
        }

        protected override QueueMessageSender CreateQueueManager()
        {
            return new QueueMessageSender();
        }

        protected override RetrieveConfigurationBaseRepository<TriggeredAction> GetRepository(UnitOfWork unitOfWork)
        {
            return unitOfWork.TriggeredActionsRepository;
        }

        protected override API.Configuration.IBaseConfigurationManager GetConfigurationManager(TriggeredAction entity, UnitOfWork unitOfWork)
        {
            return new TriggeredActionsConfigurationManager(entity, unitOfWork, Manager);
        }

        protected override void EnrichInventoryItem(TriggeredAction entity, SiteInventoryItem item)
        {
            base.EnrichInventoryItem(entity, item);
            item.ReferenceId = entity.ReferenceId;
            item.Trigger = entity.Trigger;
        }

        protected override TriggeredActionTransfer CreateFromEntity(TriggeredAction entity)
        {
            var model = base.CreateFromEntity(entity);

            // Discard child actions as they are loaded together with the parent itself
            model.ExecutingConfigurations = model.ExecutingConfigurations.Where((actionExec) => !actionExec.ParentActionId.HasValue).ToList();

            if (IsMigrating)
            {
                model.MigrationReferenceId = entity.ReferenceId;
                // The key is read from the entity's stored DataJSON and exported so that the
                // target can keep the same HTTP trigger URL.
                model.MigrationHttpTriggerApiKey = TriggeredActionJsonDataModel.Deserialize(entity.DataJSON).APIKey;
            }

            return model;
        }

        protected override TriggeredAction CreateFromModel(TriggeredActionTransfer model)
        {
            var entity = base.CreateFromModel(model);

            if (entity != null)
            {
                // Temporary discard child actions, do be recreated when handled during ProvisionEntities/Update_EntitySync
                entity.ExecutingConfigurations = entity.ExecutingConfigurations.Where((actionExec) => !actionExec.ParentActionId.HasValue).ToList();

                // Every created entity gets a new reference id, and a migration may later replace
                // it with the source's id.
                entity.ReferenceId = GuidIdUtility.GenerateGuiId();
                
                // Clearing DataJSON means the source's key is not copied. Only
                // HttpTriggerAfterEvent triggers get a freshly generated key; other triggers keep
                // null unless a migration restores a key.
                entity.DataJSON = null;

                if (model.Trigger == TriggerType.HttpTriggerAfterEvent)
                {
                    var dataJson = new TriggeredActionJsonDataModel();
                    dataJson.APIKey = UrlKeysGenerator.GenerateBase64Key();
                    entity.DataJSON = dataJson.Serialize();
                }

                // This runs last so that migrated values override the freshly generated reference
                // id and key.
                if (IsMigrating)
                {
                    KeepPublishedUrl(entity, model);
                }
            }

            return entity;
        }


        protected override bool CanBeUpdatedDuringTransfer(TriggeredActionTransfer newModel, TriggeredAction existingEntry)
        {
            // An in-place update needs an unchanged trigger type, target list id and list URL, an
            // entry that is neither disabled nor disabling, and a successful initialization. For
            // example, a model that switches the trigger type fails this check.
            return (newModel.Trigger == existingEntry.Trigger) && (newModel.TargetListId == existingEntry.TargetListId) && (newModel.TargetListUrl == existingEntry.TargetListUrl) && (!IsEntityDisabledOrDisabling(existingEntry)) && IsEntityInitalizationSuccuss(existingEntry);
        }

        protected override void UpdateEntitySync(TriggeredAction existingEntity, TriggeredActionTransfer newModel, UnitOfWork unitOfWork, TransferContainerModel container)
        {
            // Remove old execution configurations before copying them from source model (und update entity)
            // Because child groups have no Id which can be used to identify which child groups should be removed.
            foreach (var execConfig in existingEntity.ExecutingConfigurations.ToList())
                unitOfWork.TriggeredActionExecutingConfigurationsRepository.Delete(execConfig);

            // Clearing the collection leaves it holding only what is copied from the model.
            existingEntity.ExecutingConfigurations.Clear();

            CopyProperties(existingEntity, newModel);

            existingEntity.ModifiedDate = DateTime.UtcNow;

            // During migration, the source's reference id and API key replace the target's values
            // when the model carries them.
            if (IsMigrating)
            {
                KeepPublishedUrl(existingEntity, newModel);
            }

            // key property is not a part of copyable properties and it was also removed with execution configuration groups
            foreach (var execConfig in existingEntity.ExecutingConfigurations)
            {
                (execConfig).TriggeredActionId = existingEntity.Id;
            }

            // Update deployment context type based on container settings
            SetEntityDeploymentContextType(existingEntity, container);

            // Update and Save are called here, so each synced entity is committed by this method
            // itself.
            unitOfWork.TriggeredActionsRepository.Update(existingEntity);
            unitOfWork.Save();
        }

        /// <summary>
        /// Each value is replaced only when it is present: an empty Guid or an empty key leaves the
        /// existing reference id or DataJSON untouched.
        /// </summary>
        private static void KeepPublishedUrl(TriggeredAction entity, TriggeredActionTransfer model)
        {
            // Reuse old reference id for triggered action - to obtain the same webhook url
            if (Guid.Empty != model.MigrationReferenceId)
            {
                entity.ReferenceId = model.MigrationReferenceId;
            }

            // Reuse old url http trigger api key (url.{{Http-Trigger-Api-Key}})
            if (!string.IsNullOrEmpty(model.MigrationHttpTriggerApiKey))
            {
                // This overwrites the whole DataJSON with a model holding only the migrated API
                // key, replacing any key that was generated.
                entity.DataJSON = new TriggeredActionJsonDataModel
                {
                    APIKey = model.MigrationHttpTriggerApiKey
                }.Serialize();
            }
        }
    }
}
