/*
 * Maps a queued message's action type to the scheduled-action object that carries it out, and
 * hands each new action the same Quartz scheduler it was given. Each call builds a new action
 * instance, and the factory itself keeps no state.
 */
using Quartz;
using zenririx.SPNotifications.DataAccess.Helpers;
using zenririx.SPNotifications.SAWebJob.Actions;
using zenririx.SPNotifications.SAWebJob.QueueMessages;
using System;

internal sealed class ScheduledActionFactory
{
    public ScheduledActionFactory()
    {
    }

    public BaseScheduledAction CreateAction(ScheduledActionsActionType queueMessageActionType, IScheduler quartzScheduler)
    {
        switch (queueMessageActionType)
        { 
            case ScheduledActionsActionType.AddScheduledAction:
                return new AddScheduledAction(quartzScheduler);
                    
            case ScheduledActionsActionType.DeleteScheduledAction:
                return new DeleteScheduledAction(quartzScheduler);

            case ScheduledActionsActionType.SoftDeleteScheduledAction:
                return new SoftDeleteScheduledAction(quartzScheduler);

            case ScheduledActionsActionType.DisableScheduledAction:
                return new DisableScheduledAction(quartzScheduler);
                
            case ScheduledActionsActionType.RunScheduledAction:
                return new RunScheduledAction(quartzScheduler);

            // Any enum value without a case here ends in a generic exception, so callers never
            // receive a null action.
            default:
                throw new Exception("Wrong operation");
        }
    }
}
