/*
 * Adds scheduled-action fields to the telemetry of the generic triggering-action logger. The
 * scheduled action's id, cron expression, readable cron text, start time and filter are added as
 * string properties to the base logger's result.
 */
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.Common.TriggeringActions.Logger;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.ScheduledActions;

namespace zenririx.SPNotifications.SAWebJob
{

    #region Scheduled Actions
    internal sealed class ScheduledActionLogger : GenericTriggerringActionsLogger<ScheduledAction>
    {
        internal ScheduledActionLogger(ScheduledAction scheduledAction) : base(scheduledAction)
        {

        }
        public override TelemetryInfo GetLogInfo()
        {

            TelemetryInfo telemetryInfo = base.GetLogInfo();
            // With no entity the base telemetry is returned unchanged, so a logger built with a
            // null scheduled action still reports.
            if (this.Entity != null)
            {
                telemetryInfo.Properties["ScheduledActionId"] = Entity.Id.ToString();
                telemetryInfo.Properties["CronExpression"] = Entity.CronExpression;
                telemetryInfo.Properties["CronHumanText"] = Entity.CronHumanText;
                telemetryInfo.Properties["Triggering_StartDateTime"] = Entity.StartDateTime.ToString();
                // The null-conditional stores null for the Filter property when no filter is set,
                // instead of throwing.
                telemetryInfo.Properties["Filter"] = Entity.Filter?.ToString();
            }
            return telemetryInfo;
        }

    }
    #endregion// Scheduled Actions
}
