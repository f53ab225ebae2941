/*
 * Adds behaviour shared by triggering-action transfer providers on top of TransferProviderBase.
 * Skipped entities have their failure count reset, and newly built entities get UTC creation and
 * modification stamps. Incoming models are paired with existing entities by target list URL and
 * title. ScheduledActionsTransferProvider and TriggeredActionsTransferProvider derive from it and
 * supply the repository, the configuration manager and the queue sender.
 */
using zenririx.Common.ServiceData;
using zenririx.Common.ServiceData.Calculations;
using zenririx.Common.SPAccessProvider;
using zenririx.SPNotifications.API.Transfer.Models;
using zenririx.SPNotifications.Common.Messages;
using zenririx.SPNotifications.Common.Providers;
using System;
using zenririx.Common.Queue.QueueMessage;
using zenririx.Common.ServiceData.TriggeringActions;
using zenririx.Common.ServiceData.TriggeringActions.ScheduledActions;
using zenririx.Common.ServiceData.TriggeringActions.TriggeredActions;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.ServerUtilities.Utilities;
using zenririx.SPNotifications.API.Configuration;
using zenririx.SPNotifications.API.Configuration.TriggeringConfigurations;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.ScheduledActions;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions.DataJson;
using zenririx.SPNotifications.DataAccess.Repositories;
using zenririx.SPNotifications.DataAccess.Repositories.Configurations;
using zenririx.SPNotifications.SAWebJob.QueueMessages;
using zenririx.SPNotifications.WebJob.QueueMessages;

namespace zenririx.SPNotifications.API.Transfer
{
   using zenririx.CSOM;
   using SPApps.Common.ServerUtilities.Data;
   using SPApps.Common.ServerUtilities.Logging;

   /// <summary>
   /// TEntity and TModel must be triggering-action types with parameterless constructors; the
   /// execution-entity, DTO and queue-message parameters constrain which types a subclass may plug
   /// in.
   /// </summary>
   abstract class GenericTriggeringActionsTransferProvider<TEntity, TExecutionEntity, TModel, TModelDTO, TQueueMessage> :
      TransferProviderBase<TEntity, TModel>
      where TEntity : TriggeringActionBase, IRetrievableConfiguration, ITargetableConfiguration, new()
      where TExecutionEntity : TriggeringActionExecutingConfigurationsBase
      where TModel : BaseTriggeringActionTransferModel, new()
      where TModelDTO : TriggeringActionDTO, new()
      where TQueueMessage : QueueMessage, new()
   {
      protected override void OnEntitySkippedDuringTransfer( TEntity entry, UnitOfWork unitOfWork, TransferContainerModel container )
      {
         // Zeroes FailureCount before the base handling runs, so the skipped entity carries a
         // clean failure count.
         entry.FailureCount = 0;
         base.OnEntitySkippedDuringTransfer( entry, unitOfWork, container );
      }

      protected override TEntity CreateFromModel( TModel model )
      {
         var entry = base.CreateFromModel( model );

         // The base may return null; stamps are set only on a real entity, and null is passed on
         // unchanged.
         if( entry != null )
         {
            // DateTime.UtcNow is read twice, so ModifiedDate can be a few ticks later than
            // CreatedDate.
            entry.CreatedDate = DateTime.UtcNow;
            entry.ModifiedDate = DateTime.UtcNow;
         }

         return entry;
      }

      /// <summary>
      /// Triggering actions are identified by title within a list rather than by column: "Notify"
      /// on list A and "Notify" on list B are different actions.
      /// </summary>
      protected override bool IsMathed( TModel model, TEntity entity )
      {
         return model.TargetListUrl == entity.TargetListUrl &&
                model.Title == entity.Title;
      }
   }
}
