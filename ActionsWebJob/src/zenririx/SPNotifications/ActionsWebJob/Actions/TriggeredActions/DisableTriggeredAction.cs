/*
 * Disables a triggered action and first mails a deactivation notice, unless its info asks for no
 * email. DoInternalWork skips actions that are missing, already deleted, pending deletion or
 * disabled, then hands over to the base class. DeleteConfiguration marks the entity disabled
 * instead of deleting it.
 */
namespace zenririx.SPNotifications.ActionsWebJob.Actions.TriggeredActions
{
    using zenririx.Common.ServiceData.Calculations;
    using zenririx.SPNotifications.Common.Managers;
    using zenririx.SPNotifications.DataAccess;
    using zenririx.SPNotifications.DataAccess.Entities;
    using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;

    public class DisableTriggeredAction : BaseDeleteTriggeredAction
    {
        protected override bool AllowDeleteUserErrors => false;

        public override void DoInternalWork(UnitOfWork unitOfWork, Action action, bool wasFailed)
        {
            var triggeredAction = unitOfWork.TriggeredActionActionsRepository.GetTriggeredActionByActionId(action.Id);

            // An action already out of service gets neither a second email nor any further work.
            if (triggeredAction == null || triggeredAction.IsDeleted || triggeredAction.NeedToDelete || triggeredAction.Disabled)
            {
                return;
            }

            var infoModel = InfoModel.FromJson(triggeredAction.Info);
            if (!infoModel.DoNotSendEmailOnDisable)
            {
                SendNotification(triggeredAction);
            }

            base.DoInternalWork(unitOfWork, action, wasFailed);
        }

        protected override void DeleteConfiguration(UnitOfWork unitOfWork, TriggeredAction configuration)
        {
            configuration.Disabled = true;
            // Besides setting Disabled, clears the disabling flag from the stored Info JSON.
            configuration.Info = InfoModel.RemoveDisablingFlag(configuration.Info);
        }
        
        private void SendNotification(TriggeredAction triggeredAction)
        {
            var notificationMailSender = new NotificationsMailSender();
            notificationMailSender.SendTriggeredActionDeactivated(triggeredAction);
        }
    }
}
