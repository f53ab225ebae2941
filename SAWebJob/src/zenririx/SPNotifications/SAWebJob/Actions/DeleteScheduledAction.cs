/*
 * Deletes a scheduled action through the shared BaseDeleteScheduledAction flow, marking the record
 * both deleted and needing deletion, which makes QuartzJob skip it on later firings.
 */
using Quartz;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.ScheduledActions;

namespace zenririx.SPNotifications.SAWebJob.Actions
{
    public class DeleteScheduledAction : BaseDeleteScheduledAction
    {

        public DeleteScheduledAction(IScheduler scheduler) : base(scheduler)
        {
        }

        protected override void DeleteConfiguration(UnitOfWork unitOfWork, ScheduledAction scheduledAction)
        {
            // The soft delete clears this flag instead.
            scheduledAction.NeedToDelete = true;
            scheduledAction.IsDeleted = true;
            unitOfWork.Save();
        }
    }
}
