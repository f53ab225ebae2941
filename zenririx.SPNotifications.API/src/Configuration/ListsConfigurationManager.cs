/*
 * Extends the generic manager for calculations that read from a source list column and write to a
 * target list column. On top of the base mapping, it copies the source and target list URL, list
 * Id and column fields between entity and model. Subclasses call these overrides through base and
 * then add their own fields.
 */
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.Common.Messages;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;

namespace zenririx.SPNotifications.API.Configuration
{
    internal abstract class ListsConfigurationManager<TEntity, TModel> : GenericConfigurationManager<TEntity, TModel>
        where TEntity : ListsContainerBase, new()
        where TModel : CalculationListsContainerModel, new()
    {
        protected ListsConfigurationManager(int id, UnitOfWork unitOfWork, QueueMessageSender manager)
            : base(id, unitOfWork, manager)
        {
        }

        protected override TModel CreateFromEntity()
        {
            TModel model = base.CreateFromEntity();

            // SourceColumnType is copied both ways. The target side carries only name, URL and
            // list Id at this level.
            model.TargetColumnName = Entity.TargetColumnName;
            model.TargetListUrl = Entity.TargetListUrl;
            model.TargetListId = Entity.TargetListId;
            model.SourceColumnName = Entity.SourceColumnName;
            model.SourceColumnType = Entity.SourceColumnType;
            model.SourceListUrl = Entity.SourceListUrl;
            model.SourceListId = Entity.SourceListId;
            return model;
        }

        protected override TEntity CreateFromModel(TModel model)
        {
            // The base mapping runs first, so these assignments add to the tenant, solution and
            // version fields already set rather than replacing them.
            TEntity entity = base.CreateFromModel(model);
            entity.TargetColumnName = model.TargetColumnName;
            entity.TargetListUrl = model.TargetListUrl;
            entity.TargetListId = model.TargetListId;
            entity.SourceColumnName = model.SourceColumnName;
            entity.SourceListUrl = model.SourceListUrl;
            entity.SourceListId = model.SourceListId;
            entity.SourceColumnType = model.SourceColumnType;
            return entity;
        }
    }
}
