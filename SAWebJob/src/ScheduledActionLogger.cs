/*
 * Adds a scheduled action's id, cron schedule, start time and filter to the telemetry info that
 * the base triggering-action logger builds; the runner passes it as the Logger.
 */
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.Common.TriggeringActions.Logger;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.ScheduledActions;

internal sealed class ScheduledActionLogger : GenericTriggerringActionsLogger<ScheduledAction>
{
    internal ScheduledActionLogger(ScheduledAction entity) : base(entity)
    {
    }

    public override TelemetryInfo GetLogInfo()
    {
        var info = base.GetLogInfo();

        // With no entity, the base info is returned unchanged.
        if (this.Entity != null)
        {
            // Indexer assignment overwrites any value the base logger already set under the same
            // key.
            info.Properties["Id"] = this.Entity.Id.ToString();
            info.Properties["CronExpression"] = this.Entity.CronExpression;
            info.Properties["CronHumanText"] = this.Entity.CronHumanText;
            info.Properties["StartDateTime"] = this.Entity.StartDateTime.ToString();
            info.Properties["Filter"] = this.Entity.Filter;
        }

        return info;
    }
}
