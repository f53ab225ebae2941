/*
 * Maps the action type named in a queued message to the object that carries out that action, and
 * hands every created action the same Quartz scheduler the caller passes in.
 */
using System;
using zenririx.SPNotifications.SAWebJob.Actions;
using zenririx.SPNotifications.SAWebJob.QueueMessages;

internal sealed class ScheduledActionFactory
{
    public BaseScheduledAction CreateAction(ScheduledActionsActionType actionType, Quartz.IScheduler scheduler)
    {
        switch (actionType)
        {
            case ScheduledActionsActionType.AddScheduledAction:
                return new AddScheduledAction(scheduler);
            case ScheduledActionsActionType.DeleteScheduledAction:
                return new DeleteScheduledAction(scheduler);
            case ScheduledActionsActionType.SoftDeleteScheduledAction:
                return new SoftDeleteScheduledAction(scheduler);
            case ScheduledActionsActionType.DisableScheduledAction:
                return new DisableScheduledAction(scheduler);
            case ScheduledActionsActionType.RunScheduledAction:
                return new RunScheduledAction(scheduler);
            default:
                // Any enum value without a case here ends in a plain Exception, so each new action
                // type needs its own case before messages of that type can be handled.
                throw new Exception("Unsupported action type");
        }
    }
}
