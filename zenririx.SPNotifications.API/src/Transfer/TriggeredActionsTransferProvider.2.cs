/*
 * Transfers triggered actions. Conversion in either direction keeps only executing configurations
 * without a parent id. A new entity gets a fresh reference id, and its DataJSON is cleared, or
 * rebuilt with a newly generated API key for incoming-webhook triggers. An existing entity is
 * updated in place only when its trigger, target list id and target list URL match the model and
 * it is neither disabled nor disabling and initialized successfully. That update replaces every
 * executing configuration and saves once.
 */
using zenririx.SPNotifications.API.Transfer.Models;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.Common.Messages;
using zenririx.SPNotifications.Common.Providers;
using System;
using System.Linq;
using zenririx.SPApps.Common.ServerUtilities.Utilities;
using zenririx.SPNotifications.API.Configuration;
using zenririx.SPNotifications.API.Configuration.TriggeringConfigurations;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions.DataJson;
using zenririx.SPNotifications.DataAccess.Repositories;
using zenririx.SPNotifications.DataAccess.Repositories.Configurations;
using zenririx.SPNotifications.WebJob.QueueMessages;

namespace zenririx.SPNotifications.API.Transfer
{
   using zenririx.Common.ServiceData.TriggeringActions.TriggeredActions;

   class TriggeredActionsTransferProvider :
      GenericTriggeringActionsTransferProvider<TriggeredAction, TriggeredActionExecutingConfigurations, TriggeredActionTransfer, TriggeredActionDTO, NotificationsQueueMessage>
   {

      /// <summary>
      /// Uses the sender's parameterless constructor, unlike the named queue used for scheduled
      /// actions.
      /// </summary>
      protected override QueueMessageSender CreateQueueManager()
      {
         return new QueueMessageSender();
      }

      protected override RetrieveConfigurationBaseRepository<TriggeredAction> GetRepository( UnitOfWork unitOfWork )
      {
         return unitOfWork.TriggeredActionsRepository;
      }

      protected override IBaseConfigurationManager GetConfigurationManager( TriggeredAction entity, UnitOfWork unitOfWork )
      {
         return new TriggeredActionsConfigurationManager( entity, unitOfWork, Manager );
      }

      protected override TriggeredActionTransfer CreateFromEntity( TriggeredAction entity )
      {
         var model = base.CreateFromEntity( entity );
         // Only configurations whose ParentActionId is null are kept in the model.
         model.ExecutingConfigurations = model.ExecutingConfigurations.Where( actionExec => !actionExec.ParentActionId.HasValue ).ToList();
         return model;
      }

      protected override TriggeredAction CreateFromModel( TriggeredActionTransfer model )
      {
         var entry = base.CreateFromModel( model );

         if( entry != null )
         {
            entry.ExecutingConfigurations = entry.ExecutingConfigurations.Where( actionExec => !actionExec.ParentActionId.HasValue ).ToList();
            // A new reference id keeps the created entity from sharing one with its source.
            entry.ReferenceId = GuidIdUtility.GenerateGuiId();
            // Data copied from the model is discarded; only webhook triggers get new data below.
            entry.DataJSON = null;
            // A webhook trigger gets JSON holding a freshly generated base64 key, so the source's
            // key is never reused; any other trigger ends with DataJSON null.
            if( model.Trigger == TriggerType.IncomingWebHooks )
            {
               var json = new TriggeredActionJsonDataModel
               {
                  APIKey = zenririx.SPApps.Common.ServerUtilities.Cryptography.UrlKeysGenerator.GenerateBase64Key()
               };

               entry.DataJSON = json.Serialize();
            }
         }

         return entry;
      }

      protected override bool CanBeUpdatedDuringTransfer( TriggeredActionTransfer newModel, TriggeredAction existingEntry )
      {
         // Returns false if the trigger type, list id or list URL changed, or if the existing
         // entity is disabled, being disabled, or did not initialize successfully.
         return newModel.Trigger == existingEntry.Trigger &&
                newModel.TargetListId == existingEntry.TargetListId &&
                newModel.TargetListUrl == existingEntry.TargetListUrl &&
                !IsEntityDisabledOrDisabling( existingEntry ) &&
                IsEntityInitalizationSuccuss( existingEntry );
      }

      protected override void UpdateEntitySync( TriggeredAction existingEntity, TriggeredActionTransfer newModel, UnitOfWork unitOfWork, TransferContainerModel container )
      {
         // Iterates over a copy so deletions cannot disturb the loop; each old configuration is
         // deleted through its repository before the collection is emptied.
         foreach( var existingExecutingConfiguration in existingEntity.ExecutingConfigurations.ToList() )
            unitOfWork.TriggeredActionExecutingConfigurationsRepository.Delete( existingExecutingConfiguration );

         existingEntity.ExecutingConfigurations.Clear();

         // After this, the collection holds whatever configurations CopyProperties took from the
         // model.
         CopyProperties( existingEntity, newModel );
         existingEntity.ModifiedDate = DateTime.UtcNow;

         // Points each copied configuration at the existing entity's Id so that it belongs to the
         // entity being updated.
         foreach( var actionExec in existingEntity.ExecutingConfigurations )
            actionExec.TriggeredActionId = existingEntity.Id;

         SetEntityDeploymentContextType( existingEntity, container );

         unitOfWork.TriggeredActionsRepository.Update( existingEntity );
         // A single Save commits the deletions and the update together.
         unitOfWork.Save();
      }
   }
}
