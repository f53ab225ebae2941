/*
 * Treats a scheduled action as available only when its target list exists, checked through the
 * base class's Context.
 */
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.ScheduledActions;

internal sealed class ScheduledActionValidator : ClientContextHolderBase<ScheduledAction>
{
    public ScheduledActionValidator(ScheduledAction configuration) : base(configuration)
    {
    }

    public override bool IsAvailable()
    {
        return Context.ListExists(Configuration.TargetListUrl);
    }
}
