/*
 * Maps metadata inheritance records between the entity and its configuration model on top of the
 * shared list configuration base. The entity is stored through the unit of work's metadata
 * inheritance repository. Init and delete queue messages are built by a message provider that
 * wraps the currently held entity, so both message getters need Entity set.
 */
#region Namespaces

using zenririx.Common.Queue.QueueMessage;
using zenririx.Common.ServiceData.Calculations.MetadataInheritance;
using zenririx.SPNotifications.API.Configuration;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.Common.Messages;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance;
using zenririx.SPNotifications.WebJob.QueueMessages.Providers;

#endregion

namespace zenririx.SPNotifications.API.Configuration
{
  internal class MetadataConfigurationManager : ListsConfigurationManager<MetadataInheritance, MetadataConfigurationModel>
  {
    public MetadataConfigurationManager(int id, UnitOfWork unitOfWork, QueueMessageSender manager) : base(id, unitOfWork, manager)
    {
    }

    /// <summary>
    /// Entity is taken directly from the passed entry, and the base gets entry.Id, so a null entry
    /// throws before the base constructor runs.
    /// </summary>
    public MetadataConfigurationManager(MetadataInheritance entry, UnitOfWork unitOfWork, QueueMessageSender manager) : base(entry.Id, unitOfWork, manager)
    {
      Entity = entry;
    }

    /// <summary>
    /// Soft delete: the row is flagged NeedToDelete, updated and saved rather than removed. Entity
    /// is then cleared, so GetDeleteMessage and GetInitMessage must run before this call.
    /// </summary>
    public override void DeleteEntity()
    {
      Entity.NeedToDelete = true;
      UnitOfWork.MetadataInheritanceRepository.Update(Entity);
      UnitOfWork.Save();
      Entity = null;
    }

    public override QueueMessage GetDeleteMessage(DeleteMethodType deleteMethod)
    {
      return new MetadataMessageProvider(Entity).GetDeleteMessage(deleteMethod);
    }

    public override QueueMessage GetInitMessage()
    {
      return new MetadataMessageProvider(Entity).GetInitMessage();
    }

    protected override MetadataConfigurationModel CreateFromEntity()
    {
      // The base fills the shared fields, and only the two metadata-specific columns are copied
      // here; CreateFromModel mirrors this in the other direction.
      MetadataConfigurationModel result = base.CreateFromEntity();
      result.TargetLookupColumnName = Entity.TargetLookupColumnName;
      result.Relationship = Entity.Relationship;
      return result;           
    }

    protected override MetadataInheritance CreateFromModel(MetadataConfigurationModel model)
    {
      MetadataInheritance result = base.CreateFromModel(model);
      result.TargetLookupColumnName = model.TargetLookupColumnName;
      result.Relationship = model.Relationship;
      return result;
    }

    /// <summary>
    /// Inserts a new row and commits at once through the shared unit of work.
    /// </summary>
    protected override void Save(MetadataInheritance entity)
    {
      UnitOfWork.MetadataInheritanceRepository.Insert(entity);
      UnitOfWork.Save();
    }

    protected override MetadataInheritance GetEntity()
    {
      return UnitOfWork.MetadataInheritanceRepository.GetByID(Id);
    }
  }
}
