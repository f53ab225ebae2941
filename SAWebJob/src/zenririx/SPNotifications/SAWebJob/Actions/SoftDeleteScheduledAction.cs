/*
 * Soft-deletes a scheduled action through the shared BaseDeleteScheduledAction flow: the record is
 * marked deleted, but NeedToDelete is cleared, unlike in DeleteScheduledAction.
 */
using Quartz;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.ScheduledActions;

namespace zenririx.SPNotifications.SAWebJob.Actions
{
    public class SoftDeleteScheduledAction : BaseDeleteScheduledAction
    {

        public SoftDeleteScheduledAction(IScheduler scheduler) : base(scheduler)
        {
        }

        protected override void DeleteConfiguration(UnitOfWork unitOfWork, ScheduledAction scheduledAction)
        {
            // QuartzJob's deletion check reads this flag, not IsDeleted.
            scheduledAction.NeedToDelete = false;
            scheduledAction.IsDeleted = true;
            unitOfWork.Save();
        }
    }
}
