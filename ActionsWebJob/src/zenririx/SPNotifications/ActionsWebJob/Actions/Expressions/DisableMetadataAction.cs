/*
 * Disables the metadata inheritance configuration linked to an action, in the same steps as the
 * calculated-expression disable. It skips metadata that is missing, deleted, marked for deletion
 * or already disabled. It sends a deactivation email unless Info sets DoNotSendEmailOnDisable. It
 * then runs the base delete flow, whose DeleteConfiguration override sets Disabled instead of
 * deleting. The difference is that it does all of this in a UnitOfWork it opens and disposes
 * itself.
 */
using zenririx.SPNotifications.ActionsWebJob.Actions.Expressions.Configuration;
using zenririx.SPNotifications.ActionsWebJob.Actions.Metadata;
using zenririx.SPNotifications.Common.Managers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance;
using Action = zenririx.SPNotifications.DataAccess.Entities.Action;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Expressions
{
    public class DisableMetadataAction : BaseDeleteMetadataAction
    {
        protected override bool AllowDeleteUserErrors => false;

        /// <summary>
        /// The unitOfWorkDoNotUse argument is ignored. The load, the checks and the base work all
        /// share the UnitOfWork opened just below, and it is disposed when the method returns,
        /// including on the early return.
        /// </summary>
        public override void DoInternalWork(UnitOfWork unitOfWorkDoNotUse, Action action, bool wasFailed)
        {
            // get current expression
            using (UnitOfWork unitOfWork = new UnitOfWork())
            {
                // The same unit of work is passed to base.DoInternalWork below, so the entity
                // loaded here is the one the base flow changes.
                var metadata = unitOfWork.MetadataActionsRepository.GetMetadataByActionId(action.Id);

                // check already deleted
                if (metadata == null || metadata.IsDeleted || metadata.NeedToDelete || metadata.Disabled)
                {
                    return;
                }

                // send individual email
                if (!zenririx.Common.ServiceData.Calculations.InfoModel.FromJson(metadata.Info).DoNotSendEmailOnDisable)
                {
                    // The email is sent before the disabling is done.
                    SendCalculationDeactivatedEmail(metadata);
                }

                // disabling
                base.DoInternalWork(unitOfWork, action, wasFailed);
            }
        }

        protected override void DeleteConfiguration(UnitOfWork unitOfWork, MetadataInheritance configuration)
        {
            // The Disabled flag is what the check above tests, so once it is saved, a repeat of
            // this action returns early and sends no email.
            configuration.Disabled = true;
            configuration.Info = zenririx.Common.ServiceData.Calculations.InfoModel.RemoveDisablingFlag(configuration.Info);
        }

        private void SendCalculationDeactivatedEmail(MetadataInheritance metadata)
        {
            NotificationsMailSender emailSender = new NotificationsMailSender();
            emailSender.SendCalculationDeactivated(metadata, metadata.TargetColumnName);
        }
    }
}
