using zenririx.SPNotifications.API.Configuration;
using zenririx.SPNotifications.API.Transfer.Models;
using zenririx.SPNotifications.Common.Messages;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions;
using zenririx.SPNotifications.DataAccess.Repositories.Configurations;
using zenririx.Common.Queue.QueueMessage;
using System;
using System.Linq;
using zenririx.Common.ServiceData.BA.SiteTransfer;
using zenririx.Common.ServiceData.Calculations;
using zenririx.Common.ServiceData.TriggeringActions;

namespace zenririx.SPNotifications.API.Transfer
{
    /// <summary>
    /// Shared transfer logic for triggered and scheduled actions. Identity is the title, and a
    /// model matches an existing entry only when both the target list URL and the title are equal.
    /// </summary>
    internal abstract class GenericTriggeringActionsTransferProvider<TEntity, TExecutionEntity, TModel, TModelDTO, TQueueMessage> : TransferProviderBase<TEntity, TModel>
        where TEntity : TriggeringActionBase, IRetrievableConfiguration, ITargetableConfiguration, new()
        where TExecutionEntity : TriggeringActionExecutingConfigurationsBase
        where TModel : BaseTriggeringActionTransferModel, new()
        where TModelDTO : TriggeringActionDTO, new()
        where TQueueMessage : QueueMessage, new()
    {

        /// <summary>
        /// Event triggered once the given entity model is found as already deployed on target, and for that reason is skipped during transfer from source to target.
        /// </summary>
        /// <param name="entry">Lists notification entry from source which were skipped during transfer</param>
        /// <param name="unitOfWork">UnitOfWork object.</param>
        /// <param name="container">Contains partially transfered meta-data such as Documents/Picture libraries and Lists (without their columns and references to other sites/libraries/lists)</param>
        protected override void OnEntitySkippedDuringTransfer(TEntity entry, UnitOfWork unitOfWork, TransferContainerModel container)
        {
            // Cleared before the base handling runs, so the base sees a failure count of zero for
            // the skipped entry.
            entry.FailureCount = 0;

            base.OnEntitySkippedDuringTransfer(entry, unitOfWork, container);
        }

        /// <summary>
        /// Creates Entity from Model data.
        /// </summary>
        /// <param name="model">Model structure.</param>
        /// <returns>Returns entity created from <paramref name="model"/>.</returns>
        protected override TEntity CreateFromModel(TModel model)
        {
            TEntity entity = base.CreateFromModel(model);

            // The base may return null; in that case nothing is stamped and null is passed on.
            if (entity != null)
            {
                // The entity is new on the target, so both timestamps are set, in UTC.
                entity.CreatedDate = DateTime.UtcNow;
                entity.ModifiedDate = DateTime.UtcNow;
            }

            return entity;
        }

        protected override string GetIdentityDiscriminator(TEntity entity)
        {
            return entity.Title;
        }

        protected override void EnrichInventoryItem(TEntity entity, SiteInventoryItem item)
        {
            base.EnrichInventoryItem(entity, item);
            item.Title = entity.Title;
        }

        protected override bool IsMathed(TModel model, TEntity entity)
        {
            // Both must be equal. The same title on a different list counts as a separate action.
            return model.TargetListUrl == entity.TargetListUrl && model.Title == entity.Title;
        }
    }
}
