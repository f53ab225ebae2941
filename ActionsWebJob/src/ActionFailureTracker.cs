/*
 * Reports a failed action as one telemetry event, using the properties from the action's log info
 * under the action's name and no metrics.
 */
using System;
using System.Collections.Generic;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.ActionsWebJob.Actions;
using zenririx.SPNotifications.Common.Actions;
using Action = zenririx.SPNotifications.DataAccess.Entities.Action;

internal sealed class ActionFailureTracker : ActionFailureHandler
{
    public ActionFailureTracker()
    {
    }

    public override void HandleFailure(Action action, BaseAction baseAction, AggregateException exception)
    {
        // The cast gives the null a type, which decides which TrackEvent overload the call binds
        // to.
        TelemetryLogger.TrackEvent("<aggregate-failure-event>",
            ActionLogger.GetLogInfo(action, baseAction.GetActionName()).Properties,
            (Dictionary<string, double>)null);
    }
}
