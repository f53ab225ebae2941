/*
 * Soft-deletes a triggered action by changing flags on the entity instead of removing it.
 */
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.TriggeredActions
{
    public class SoftDeleteTriggeredAction : BaseDeleteTriggeredAction
    {
        public SoftDeleteTriggeredAction()
        {
        }

        /// <summary>
        /// Only the entity's properties change; the unit of work is not used here, so saving is
        /// left to the caller.
        /// </summary>
        protected override void DeleteConfiguration(UnitOfWork unitOfWork, TriggeredAction triggeredAction)
        {
            triggeredAction.ChangeLogId = null;
            triggeredAction.NeedToDelete = false;
            triggeredAction.IsDeleted = true;
        }
    }
}
