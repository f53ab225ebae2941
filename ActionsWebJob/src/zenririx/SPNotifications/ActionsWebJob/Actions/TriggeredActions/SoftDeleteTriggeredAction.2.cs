/*
 * Soft-deletes a triggered action: it detaches it from its change log, clears its pending-delete
 * flag and sets IsDeleted, so the record stays. Only entity properties change; nothing here saves
 * them.
 */
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.TriggeredActions
{
    /// <summary>
    /// Soft Delete the triggered action.
    /// </summary>
    public class SoftDeleteTriggeredAction : BaseDeleteTriggeredAction
    {
        protected override void DeleteConfiguration(UnitOfWork unitOfWork, TriggeredAction triggeredAction)
        {
            triggeredAction.ChangeLogId = null;
            triggeredAction.NeedToDelete = false;
            triggeredAction.IsDeleted = true;
        }
    }
}
