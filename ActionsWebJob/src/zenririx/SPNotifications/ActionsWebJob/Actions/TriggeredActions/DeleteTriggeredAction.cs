/*
 * Deletes a triggered action by flagging it, setting both NeedToDelete and IsDeleted rather than
 * removing the entity through the unit of work.
 */
namespace zenririx.SPNotifications.ActionsWebJob.Actions.TriggeredActions
{
    using zenririx.SPNotifications.DataAccess;
    using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;

    public class DeleteTriggeredAction : BaseDeleteTriggeredAction
    {
        protected override void DeleteConfiguration(UnitOfWork unitOfWork, TriggeredAction triggeredAction)
        {
            triggeredAction.NeedToDelete = true;
            triggeredAction.IsDeleted = true;
        }
    }
}
