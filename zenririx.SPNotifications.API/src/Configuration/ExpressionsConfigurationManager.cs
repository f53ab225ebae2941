/*
 * Builds and stores calculated-expression configurations. It maps the target column and list
 * fields between entity and model, and converts the expression between its stored JSON form and
 * the model's code form through ExpressionModel. It follows the generic manager lifecycle: the
 * entity is fetched by Id on demand, inserted on save, marked with NeedToDelete on delete, and
 * described to the queue by a calculated-expressions message provider.
 */
using zenririx.Common.Queue.QueueMessage;
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;
using zenririx.SPNotifications.Common.Messages;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression;
using zenririx.SPNotifications.WebJob.QueueMessages.Providers;
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.SPNotifications.API.Configuration
{
    internal class ExpressionsConfigurationManager : GenericConfigurationManager<CalculatedExpression, CalculatedExpressionConfigurationModel>
    {
        public ExpressionsConfigurationManager(int id, UnitOfWork unitOfWork, QueueMessageSender manager)
            : base(id, unitOfWork, manager)
        {
        }

        /// <summary>
        /// Supplying the entity directly avoids the lookup by Id that Entity would otherwise run on
        /// first access.
        /// </summary>
        public ExpressionsConfigurationManager(CalculatedExpression entry, UnitOfWork unitOfWork, QueueMessageSender manager) : base(entry.Id, unitOfWork,
            manager)
        {
            Entity = entry;
        }

        protected override CalculatedExpressionConfigurationModel CreateFromEntity()
        {
            var model = base.CreateFromEntity();

            model.TargetColumnName = Entity.TargetColumnName;
            model.TargetColumnType = Entity.TargetColumnType;
            model.TargetListUrl = Entity.TargetListUrl;
            model.TargetListId = Entity.TargetListId;
            // The entity keeps the expression as JSON. It is converted to code for the model here
            // and back to JSON in CreateFromModel, so the two conversions must stay inverse for a
            // round trip to keep the expression unchanged.
            model.Expression = ExpressionModel.ConvertCodeFromJson(Entity.Expression);

            return model;
        }

        protected override CalculatedExpression CreateFromModel(CalculatedExpressionConfigurationModel model)
        {
            var entity = base.CreateFromModel(model);

            entity.TargetColumnName = model.TargetColumnName;
            entity.TargetColumnType = model.TargetColumnType;
            entity.TargetListUrl = model.TargetListUrl;
            entity.TargetListId = model.TargetListId;
            entity.Expression = new ExpressionModel(model.Expression).ConvertToJson();

            return entity;
        }

        protected override CalculatedExpression GetEntity()
        {
            return UnitOfWork.CalculatedExpressionRepository.GetExpressionById(Id);
        }

        public override void DeleteEntity()
        {
            // Only the flag is set and the row updated. Nothing is removed from the repository
            // here.
            this.Entity.NeedToDelete = true;

            this.UnitOfWork.CalculatedExpressionRepository.Update(this.Entity);
            this.UnitOfWork.Save();
            // Dropping the cached entity forces the next Entity read back through
            // GetExpressionById.
            this.Entity = null;
        }

        public override QueueMessage GetDeleteMessage(SPNotifications.Common.DeleteMethodType deleteMethod)
        {
            return new CalculatedExpressionsMessageProvider(Entity).GetDeleteMessage(deleteMethod);
        }

        public override QueueMessage GetInitMessage()
        {
            return new CalculatedExpressionsMessageProvider(this.Entity).GetInitMessage();
        }

        protected override void Save(CalculatedExpression expression)
        {
            this.UnitOfWork.CalculatedExpressionRepository.Insert(expression);

            this.UnitOfWork.Save();
        }
    }
}
