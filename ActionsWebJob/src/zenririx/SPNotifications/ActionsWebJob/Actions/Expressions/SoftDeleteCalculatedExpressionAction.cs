/*
 * Soft-deletes a calculated expression. The base delete flow's DeleteConfiguration hook here
 * clears the pending-deletion flag and sets IsDeleted, so the entity stays stored but is marked as
 * deleted.
 */
using zenririx.SPNotifications.ActionsWebJob.Actions.Expressions.Configuration;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression;
using Action = zenririx.SPNotifications.DataAccess.Entities.Action;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Expressions
{
    public class SoftDeleteCalculatedExpressionAction : BaseDeleteCalculatedExpressionAction
    {
        protected override void DeleteConfiguration(UnitOfWork unitOfWork, CalculatedExpression configuration)
        {
            configuration.NeedToDelete = false;
            configuration.IsDeleted = true;
        }
    }
}
