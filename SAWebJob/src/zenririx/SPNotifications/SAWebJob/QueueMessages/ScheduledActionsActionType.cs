/*
 * Operations a scheduled-action handler can run. The values start at 1, so the default 0 names
 * none.
 */
namespace zenririx.SPNotifications.SAWebJob.QueueMessages
{
    public enum ScheduledActionsActionType
    {
        DeleteScheduledAction=1,
        AddScheduledAction=2,
        RunScheduledAction=3,
        SoftDeleteScheduledAction=4,
        DisableScheduledAction=5
    }
}
