/*
 * Builds and stores aggregation calculations. It adds the aggregation's filter, function, source
 * lookup column and relationship to the shared list-container mapping. The entity is read lazily
 * by Id through the aggregation repository and inserted on save. Deletion only flags the entity
 * and updates it. Queue messages come from an aggregation message provider built over the current
 * entity.
 */
using zenririx.Common.Queue.QueueMessage;
using zenririx.Common.ServiceData.Calculations.Aggregations;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.Common.Messages;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;
using zenririx.SPNotifications.WebJob.QueueMessages;
using zenririx.SPNotifications.WebJob.QueueMessages.Providers;

namespace zenririx.SPNotifications.API.Configuration
{
    internal class AggregationConfigurationManager : ListsConfigurationManager<Aggregation, AggregationConfigurationModel>
    {
        public AggregationConfigurationManager(int id, UnitOfWork unitOfWork, QueueMessageSender manager)
            : base(id, unitOfWork, manager)
        {
        }

        /// <summary>
        /// Assigning Entity here skips the repository lookup that the Id-based constructor defers
        /// until first access. The Id comes from the entry itself.
        /// </summary>
        public AggregationConfigurationManager(Aggregation entry, UnitOfWork unitOfWork, QueueMessageSender manager) : base(entry.Id,
            unitOfWork, manager)
        {
            Entity = entry;
        }

        protected override AggregationConfigurationModel CreateFromEntity()
        {
            AggregationConfigurationModel model = base.CreateFromEntity();

            model.Filter = Entity.Filter;
            // The model's TypeId holds what the entity stores as FunctionId. CreateFromModel maps
            // it back the other way.
            model.TypeId = Entity.FunctionId;
            model.SourceLookupColumnName = Entity.SourceLookupColumnName;
            model.Relationship = Entity.Relationship;
            return model;
        }

        protected override void Save(Aggregation entity)
        {
            this.UnitOfWork.AggregationRepository.Insert(entity);

            this.UnitOfWork.Save();
        }

        protected override Aggregation CreateFromModel(AggregationConfigurationModel model)
        {
            var entity = base.CreateFromModel(model);

            entity.FunctionId = model.TypeId;
            entity.Filter = model.Filter;
            entity.SourceLookupColumnName = model.SourceLookupColumnName;
            entity.Relationship = model.Relationship;

            return entity;
        }

        public override void DeleteEntity()
        {
            // Deletion sets a flag and updates the row instead of removing it, so the row stays in
            // the database with NeedToDelete set.
            Entity.NeedToDelete = true;

            this.UnitOfWork.AggregationRepository.Update(this.Entity);
            this.UnitOfWork.Save();
            // Clearing the cached entity means the next Entity access goes back to the repository
            // by Id.
            this.Entity = null;
        }

        public override QueueMessage GetDeleteMessage(DeleteMethodType deleteMethod)
        {
            // The base Delete builds this message before calling DeleteEntity, because
            // DeleteEntity clears Entity and the provider needs it.
            return new AggregationMessageProvider(Entity).GetDeleteMessage(deleteMethod);
        }

        public override QueueMessage GetInitMessage()
        {
            return new AggregationMessageProvider(this.Entity).GetInitMessage();
        }

        protected override Aggregation GetEntity()
        {
            return this.UnitOfWork.AggregationRepository.GetByID(this.Id);
        }
    }
}
