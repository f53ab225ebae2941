using zenririx.SPNotifications.API.Configuration;
using zenririx.SPNotifications.API.Configuration.TriggeringConfigurations;
using zenririx.SPNotifications.API.Transfer.Models;
using zenririx.SPNotifications.Common.Messages;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.ScheduledActions;
using zenririx.SPNotifications.DataAccess.Repositories.Configurations;
using zenririx.SPNotifications.SAWebJob.QueueMessages;
using zenririx.CSOM.DataProviders;
using System;
using System.Collections.Generic;
using zenririx.Common.ServiceData.TriggeringActions.ScheduledActions;
using System.Linq;


namespace zenririx.SPNotifications.API.Transfer
{
    /// <summary>
    /// Copies scheduled actions. Each import gets a new id and the time zone of the site that
    /// ProvisionEntities targets.
    /// </summary>
    internal class ScheduledActionsTransferProvider : GenericTriggeringActionsTransferProvider<ScheduledAction, ScheduledActionExecutingConfigurations, ScheduledActionTransfer, ScheduledActionDTO, ScheduledActionsQueueMessage>
    {
        private TransferContainerModel _transferContainer;

        /// <summary>
        /// Stores time zone id of the first loaded scheduled actio - no need to recalcualte it during seach import a it's always the same
        /// </summary>
        private string _timeZoneIdCached;

        protected override IBaseConfigurationManager GetConfigurationManager(ScheduledAction entity, UnitOfWork unitOfWork)
        {
            return new ScheduledActionsConfigurationManager(entity, unitOfWork, Manager);
        }

        protected override QueueMessageSender CreateQueueManager()
        {
            // Scheduled actions go to this named queue instead of the one the parameterless
            // constructor uses.
            return new QueueMessageSender("skybowssscheduledactionsqueue");
        }

        protected override RetrieveConfigurationBaseRepository<ScheduledAction> GetRepository(UnitOfWork unitOfWork)
        {
            return unitOfWork.ScheduledActionsRepository;
        }

        protected override ScheduledActionTransfer CreateFromEntity(ScheduledAction entity)
        {
            var model = base.CreateFromEntity(entity);

            // Discard child actions as they are loaded together with the parent itself
            model.ExecutingConfigurations = model.ExecutingConfigurations.Where((actionExec) => !actionExec.ParentActionId.HasValue).ToList();

            return model;
        }

        protected override ScheduledAction CreateFromModel(ScheduledActionTransfer model)
        {
            var entity = base.CreateFromModel(model);

            if (entity != null)
            {
                // Temporary discard child actions, do be recreated when handled during ProvisionEntities/Update_EntitySync
                entity.ExecutingConfigurations = entity.ExecutingConfigurations.Where((actionExec) => !actionExec.ParentActionId.HasValue).ToList();

                // Gives the copy its own key instead of the source entity's id.
                entity.Id = Guid.NewGuid();
                // Needs _transferContainer, which is set only in ProvisionEntities. Called before
                // that, LoadTimeZoneId fails with a null reference.
                entity.TimeZoneId = LoadTimeZoneId(model);
            }

            return entity;
        }

        protected override void ProvisionEntities(List<ScheduledActionTransfer> models, TransferContainerModel container, UnitOfWork unitOfWork)
        {
            _transferContainer = container;

            base.ProvisionEntities(models, container, unitOfWork);
        }

        /// <summary>
        /// Load time zone id from source. Once loaded method just returns cached value. Only force parameter can result in re-loading time zone from source.
        /// </summary>
        private string LoadTimeZoneId(ScheduledActionTransfer model, bool force = false)
        {
            // Loaded once for each provider instance. Every later model reuses the first model's
            // time zone, even if its tenant or web URL differs, unless force is set.
            if ((_timeZoneIdCached == null) || force)
            {
                var timeZone = new TimeZoneProvider(ClientContextProvider.CreateContextProvider(model.TenantId, model.WebUrl, _transferContainer.DeploymentContextType, _transferContainer.PublishData != null).GetContext()).GetCurrentSPTimeZone();
                _timeZoneIdCached = timeZone.Id;
            }

            return _timeZoneIdCached;
        }
    }
}
