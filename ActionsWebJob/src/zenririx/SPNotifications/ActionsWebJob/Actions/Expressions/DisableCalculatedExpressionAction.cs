/*
 * Disables the calculated expression linked to an action rather than removing it. The expression
 * is loaded by action id, and the method stops at once if it is missing, deleted, marked for
 * deletion or already disabled. Otherwise a deactivation email is sent, unless the expression's
 * Info JSON sets DoNotSendEmailOnDisable. The base delete flow then runs, and the
 * DeleteConfiguration override here turns that delete into setting Disabled and rewriting Info.
 */
using zenririx.SPNotifications.ActionsWebJob.Actions.Expressions.Configuration;
using zenririx.SPNotifications.Common.Managers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression;
using Action = zenririx.SPNotifications.DataAccess.Entities.Action;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Expressions
{
    public class DisableCalculatedExpressionAction : BaseDeleteCalculatedExpressionAction
    {
        protected override bool AllowDeleteUserErrors => false;

        public override void DoInternalWork(UnitOfWork unitOfWork, Action action, bool wasFailed)
        {
            // get current expression
            var expression = unitOfWork.CalculatedExpressionActionRepository.GetExpressionByActionId(action.Id);

            // check already deleted
            if (expression == null || expression.IsDeleted || expression.NeedToDelete || expression.Disabled)
            {
                // Returning here makes a repeated disable for the same action do nothing, so a
                // second email is never sent for an expression that is already disabled.
                return;
            }

            // send individual email
            if (!zenririx.Common.ServiceData.Calculations.InfoModel.FromJson(expression.Info).DoNotSendEmailOnDisable)
            {
                // The email is sent before the base work starts.
                SendCalculationDeactivatedEmail(expression);
            }

            // disabling
            base.DoInternalWork(unitOfWork, action, wasFailed);
        }

        protected override void DeleteConfiguration(UnitOfWork unitOfWork, CalculatedExpression configuration)
        {
            // Disabled is one of the flags checked at the top of DoInternalWork, so later runs for
            // this action return early.
            configuration.Disabled = true;
            configuration.Info = zenririx.Common.ServiceData.Calculations.InfoModel.RemoveDisablingFlag(configuration.Info);
        }

        private void SendCalculationDeactivatedEmail(CalculatedExpression expression)
        {
            NotificationsMailSender emailSender = new NotificationsMailSender();
            emailSender.SendCalculationDeactivated(expression, expression.TargetColumnName);
        }
    }
}
