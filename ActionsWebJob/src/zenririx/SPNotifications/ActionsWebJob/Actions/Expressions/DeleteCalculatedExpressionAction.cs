/*
 * Concrete delete action that finishes the shared cleanup by removing the calculated expression
 * record through its repository.
 */
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Expressions
{
    public class DeleteCalculatedExpressionAction : BaseDeleteCalculatedExpressionAction
    {
        public DeleteCalculatedExpressionAction()
        {
        }

        protected override void DeleteConfiguration(UnitOfWork unitOfWork, CalculatedExpression configuration)
        {
            unitOfWork.CalculatedExpressionRepository.Delete(configuration);
        }
    }
}
