/*
 * Defines how a failed action is handled, given the action entity, its processor and the
 * aggregated exceptions.
 */
using zenririx.SPNotifications.ActionsWebJob.Actions;
using System;
using Action = zenririx.SPNotifications.DataAccess.Entities.Action;

internal abstract class ActionFailureHandler
{
    public abstract void HandleFailure(Action action, BaseAction actionProcessor, AggregateException multicatchException); 
}
