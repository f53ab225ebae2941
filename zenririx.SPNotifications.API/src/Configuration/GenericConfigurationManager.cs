/*
 * Provides the shared lifecycle for calculation configurations: a lazily loaded entity, conversion
 * between entity and model, and add, delete, disable and reactivate flows. Each flow changes the
 * database and then queues messages for background processing. Subclasses supply how the entity is
 * fetched, inserted and flagged for deletion, and which init and delete messages describe it.
 * Message building reads the cached Entity, so each flow builds its message before the entity is
 * changed or cleared. Disposing the manager disposes the unit of work it was given.
 */
using System;
using zenririx.Common.Queue.QueueMessage;
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.Common.Messages;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;

namespace zenririx.SPNotifications.API.Configuration
{
    internal abstract partial class
        GenericConfigurationManager<TEntity, TModel> : IDisposable, IConfigurationManager, IBaseConfigurationManager
        where TEntity : CalculationBase, new()
        where TModel : CalculationConfigurationModel, new()
    {
        private TEntity entity;

        protected UnitOfWork UnitOfWork { get; }
        protected CalculationType ActualCalulationType { get; set; }
        public QueueMessageSender Manager { get; }
        public int Id { get; private set; }

        /// <summary>
        /// The getter caches only a non-null result. While GetEntity returns null, every access
        /// queries again, and HasConfiguration relies on that lookup.
        /// </summary>
        protected TEntity Entity
        {
            get => entity ?? (entity = GetEntity());
            set => entity = value;
        }

        public bool HasConfiguration()
        {
            return this.Entity != null;
        }

        protected GenericConfigurationManager(int id, UnitOfWork unitOfWork, QueueMessageSender manager)
        {
            Id = id;
            UnitOfWork = unitOfWork;
            Manager = manager;
        }

        public CalculationConfigurationModel GetModel()
        {
            return CreateFromEntity();
        }

        protected virtual TModel CreateFromEntity()
        {
            var model = new TModel();
            model.Id = Entity.Id;
            model.StateInfo = InfoModel.FromJson(Entity.Info);
            // The error count comes from a separate user-error query keyed by the entity's type
            // and Id.
            model.ErrorsCount = this.UnitOfWork.UserErrorRepository.Count(Entity.Type, Entity.Id);
            model.SolutionId = Entity.SolutionId;
            model.IncrementVersion = Entity.IncrementVersion;
            model.OriginalCalculationType = Entity.Type;
            model.Disabled = Entity.Disabled;

            return model;
        }

        protected virtual TEntity CreateFromModel(TModel model)
        {
            // Only these fields are copied into a new entity. Id, Info and Disabled are left as
            // the new entity holds them.
            TEntity entity = new TEntity
            {
                CustomerIdentifier = model.CustomerIdentifier,
                SolutionId = model.SolutionId,
                TenantId = model.TenantId,
                WebUrl = model.WebUrl,
                IncrementVersion = model.IncrementVersion
            };
            return entity;
        }

        /// <summary>
        /// The message returned for managerForDelete, if any, and the init message for the new
        /// entry go into one SequentialQueueMessage in that order. When both are null, nothing is
        /// queued.
        /// </summary>
        public virtual void Add(TEntity entry, IConfigurationManager managerForDelete)
        {
            SequentialQueueMessage sequential = new SequentialQueueMessage();
            var deleteExpressionFromDbMessageQueue =
                NotificationsGlobalManager.DeleteCalculation(managerForDelete);

            if (deleteExpressionFromDbMessageQueue != null)
            {
                sequential.Messages.Add(deleteExpressionFromDbMessageQueue);
            }

            Save(entry);
            // Entity must point at the saved entry before GetInitMessage, because the message
            // providers read Entity.
            Entity = entry;
            var initMessage = GetInitMessage();

            if (initMessage != null)
            {
                sequential.Messages.Add(initMessage);
            }

            if (sequential.Messages.Count > 0)
            {
                this.Manager.AddToQueue(sequential);
            }
        }

        public void Delete(DeleteMethodType deleteMethod)
        {
            // Disable takes its own path, which keeps the entity and only flags its state info.
            if (deleteMethod == DeleteMethodType.Disable)
            {
                this.Disable(true);
                return;
            }

            if (!HasConfiguration())
            {
                return;
            }

            // The message is built while Entity is still loaded, because DeleteEntity sets it to
            // null.
            var message = GetDeleteMessage(deleteMethod);

            DeleteEntity();

            Manager.AddToQueue(message);
        }

        public void Disable(bool bSendNotification)
        {
            if (!HasConfiguration())
            {
                return;
            }
            var message = GetDeleteMessage(DeleteMethodType.Disable);

            // The Info JSON is rewritten with the disabling flag and saved before the message is
            // queued.
            Entity.Info = InfoModel.SetDisablingFlag(Entity.Info, bSendNotification);

            this.UnitOfWork.Save();
            Manager.AddToQueue(message);
        }

        public virtual void Reactivate()
        {
            // A fresh InfoModel replaces the whole stored state, so any earlier flags such as
            // disabling are dropped and only Initializing is set.
            var infoModel = new InfoModel();
            infoModel.Initializing = true;
            string stateInfo = infoModel.ToJson();
            Entity.Info = stateInfo;

            UnitOfWork.Save();
            var initMessage = GetInitMessage();
            Manager.AddToQueue(initMessage);
        }

        public void Dispose()
        {
            UnitOfWork.Dispose();
        }

        public abstract void DeleteEntity();
        public abstract QueueMessage GetDeleteMessage(DeleteMethodType deleteMethod);
        public abstract QueueMessage GetInitMessage();
        protected abstract void Save(TEntity entity);
        protected abstract TEntity GetEntity();
    }
}
