/*
 * Transfers scheduled actions. CreateFromEntity and CreateFromModel both keep only executing
 * configurations without a ParentActionId. A new entity also gets a fresh Id and the SharePoint
 * time zone id of the model's site. The time zone lookup reads the transfer container, which
 * ProvisionEntities stores in a field before running the base provisioning, so CreateFromModel
 * depends on being reached through ProvisionEntities. The zone is fetched once per provider
 * instance and reused afterwards.
 */
using System;
using System.Linq;
using zenririx.Common.ServiceData.TriggeringActions.ScheduledActions;
using zenririx.Common.SPAccessProvider;
using zenririx.CSOM.DataProviders;
using zenririx.SPNotifications.API.Configuration;
using zenririx.SPNotifications.API.Configuration.TriggeringConfigurations;
using zenririx.SPNotifications.API.Transfer.Models;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.Common.Messages;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.ScheduledActions;
using zenririx.SPNotifications.DataAccess.Repositories;
using zenririx.SPNotifications.DataAccess.Repositories.Configurations;
using zenririx.SPNotifications.SAWebJob.QueueMessages;

namespace zenririx.SPNotifications.API.Transfer
{
   class ScheduledActionsTransferProvider :
      GenericTriggeringActionsTransferProvider<ScheduledAction, ScheduledActionExecutingConfigurations,
         ScheduledActionTransfer,
         ScheduledActionDTO, ScheduledActionsQueueMessage>
   {
      /// <summary>
      /// Set only in ProvisionEntities; LoadTimeZoneId reads its deployment context type and
      /// publish data.
      /// </summary>
      private TransferContainerModel _transferContainer;
      /// <summary>
      /// Null until the first lookup. After that, every model this instance handles gets the same
      /// id, whatever its tenant or web URL, unless force is passed.
      /// </summary>
      private string _timeZoneIdCached;

      protected override IBaseConfigurationManager GetConfigurationManager( ScheduledAction entity, UnitOfWork unitOfWork )
      {
         return new ScheduledActionsConfigurationManager( entity, unitOfWork, Manager );
      }

      protected override zenririx.SPNotifications.Common.Messages.QueueMessageSender CreateQueueManager()
      {
         // Scheduled actions use a named queue, while the triggered-action provider uses the
         // sender's parameterless constructor.
         return new QueueMessageSender( "skybowssscheduledactionsqueue" );
      }

      protected override RetrieveConfigurationBaseRepository<ScheduledAction> GetRepository( UnitOfWork unitOfWork )
      {
         return unitOfWork.ScheduledActionsRepository;
      }

      protected override ScheduledActionTransfer CreateFromEntity( ScheduledAction entity )
      {
         var model = base.CreateFromEntity( entity );
         // Only configurations whose ParentActionId is null stay in the model.
         model.ExecutingConfigurations = model.ExecutingConfigurations.Where( actionExec => !actionExec.ParentActionId.HasValue ).ToList();
         return model;
      }

      protected override ScheduledAction CreateFromModel( ScheduledActionTransfer model )
      {
         var entry = base.CreateFromModel( model );

         if( entry != null )
         {
            entry.ExecutingConfigurations = entry.ExecutingConfigurations.Where( actionExec => !actionExec.ParentActionId.HasValue ).ToList();

            // A fresh Guid keeps the new entity from carrying the Id it had in the source data.
            entry.Id = Guid.NewGuid();
            entry.TimeZoneId = LoadTimeZoneId( model );
         }

         return entry;
      }

      protected override void ProvisionEntities( System.Collections.Generic.List<ScheduledActionTransfer> models, TransferContainerModel container, UnitOfWork unitOfWork )
      {
         _transferContainer = container;
         // The container must be stored before the base runs, since entity creation during
         // provisioning reads it.
         base.ProvisionEntities( models, container, unitOfWork );
      }


      string LoadTimeZoneId( ScheduledActionTransfer model, bool force = false )
      {
         if( _timeZoneIdCached == null || force )
         {
            // The context targets the model's tenant and web; the last argument is true when the
            // container has PublishData.
            var timeZone = new TimeZoneProvider( ClientContextProvider
               .CreateContextProvider( model.TenantId, model.WebUrl, _transferContainer.DeploymentContextType, _transferContainer.PublishData != null )
               .GetContext()
            ).GetCurrentSPTimeZone();

            _timeZoneIdCached = timeZone.Id;
         }

         return _timeZoneIdCached;
      }
   }
}
