/*
 * Disables an aggregation without deleting it. The aggregation for the queued action is looked up
 * and skipped if it is missing, deleted, marked for deletion or already disabled. Unless its Info
 * JSON opts out, a deactivation email is sent, and then the base delete flow runs.
 */
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common;
using zenririx.SPNotifications.Common.Managers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;
using zenririx.SPNotifications.DataAccess.Repositories;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations
{
    public class DisableAggregationAction : BaseDeleteAggregationAction
    {
        public DisableAggregationAction() { }

        protected override bool AllowDeleteUserErrors => false;

        public override void DoInternalWork(UnitOfWork unitOfWork, Action action, bool wasFailed)
        {
            var aggregation = unitOfWork.AggregationActionsRepository.GetAggregationByActionId(action.Id);

            // Returning early means a repeated disable action sends no second email and leaves
            // deleted or deleting aggregations alone.
            if (aggregation == null || aggregation.IsDeleted || aggregation.NeedToDelete || aggregation.Disabled) return;


            if (!InfoModel
                .FromJson(aggregation.Info)
                .DoNotSendEmailOnDisable)
            {
                SendDeactivatedEmails(aggregation);
            }


            base.DoInternalWork(unitOfWork, action, wasFailed);
        }

        protected override void DeleteConfiguration(UnitOfWork unitOfWork, Aggregation configuration)
        {
            // Unlike the soft delete, only Disabled is set, and IsDeleted and NeedToDelete stay as
            // they are.
            configuration.Disabled = true;
            configuration.Info = InfoModel.RemoveDisablingFlag(configuration.Info);
        }

        private void SendDeactivatedEmails(Aggregation aggregation)
        {
            new NotificationsMailSender().SendCalculationDeactivated(aggregation, aggregation.TargetColumnName);
        }
    }
}
