/*
 * Accessor selected for CreateConfiguraitonCA actions: it loads a calculated expression by id
 * through the unit of work and reaches its change log through the expression's column references.
 */
using System.Linq;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using CalculatedExpressionEntity = zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression.CalculatedExpression;

[ActionTypes(ActionType.CreateConfiguraitonCA)]
sealed class CalculatedExpressionHandler : ConfigurationAccessorBase<IRetrievableConfiguration>
{
    public override IRetrievableConfiguration GetConfiguration(UnitOfWork uow, int id)
    {
        return uow.CalculatedExpressionRepository.GetExpressionById(id);
    }

    public override ChangeLog GetChangeLog(IRetrievableConfiguration configuration)
    {
        // The configuration must be a CalculatedExpression entity; an expression with no column
        // references yields null.
        return ((CalculatedExpressionEntity)configuration).ChangeLogColumnRefs
            .Select(r => r.ChangeLogColumn.ChangeLog)
            .FirstOrDefault();
    }
}
