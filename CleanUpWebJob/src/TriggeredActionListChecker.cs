/*
 * Holds a client context for a triggered action and reports availability by passing the action's
 * TargetListUrl to the context's ListExists.
 */
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;

internal sealed class TriggeredActionListChecker : ClientContextHolderBase<TriggeredAction>
{
    public TriggeredActionListChecker(TriggeredAction triggeredAction) : base(triggeredAction)
    {
    }

    public override bool IsAvailable()
    {
        return Context.ListExists(Configuration.TargetListUrl);
    }
}
