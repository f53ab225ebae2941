/*
 * Handles a failed action by recording a telemetry event whose properties are built from the
 * action entity and the name of the action it came from, without rethrowing the exceptions.
 */
using System;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.ActionsWebJob.Actions;
using zenririx.SPNotifications.Common.Actions;

internal sealed class ActionFailureLogger : ActionFailureHandler
{
    public ActionFailureLogger()
    {
    }

    /// <summary>
    /// Only records a ResumeStatusesFromAction telemetry event with the action's log properties.
    /// </summary>
    public override void HandleFailure(zenririx.SPNotifications.DataAccess.Entities.Action action, BaseAction fromAction, AggregateException exceptions)
    {
        // Every failure uses the same event name, so only the properties tell failures apart.
        TelemetryLogger.TrackEvent("ResumeStatusesFromAction", ActionLogger.GetLogInfo(action, fromAction.GetActionName()).Properties, null);
    }
}
