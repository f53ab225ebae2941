/*
 * Builds a telemetry record for one action. It does this by copying the caller's action name and
 * the entity's id, type, tenant and status into string properties, so every logged action carries
 * the same property keys.
 */
namespace zenririx.SPNotifications.Common.Actions
{
    using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
    using zenririx.SPNotifications.DataAccess.Entities;

    public class ActionLogger
    {
        public static TelemetryInfo GetLogInfo(DataAccess.Entities.Action action, string actionName)
        {
            // The "calculation_type" key takes the entity's ActionType, and each value is
            // converted with ToString, so enum values are logged by name.
            return new TelemetryInfo()
            {
                Properties = {
                                 { "action_type", actionName },
                                 { "action_id", action.Id.ToString() },
                                 { "calculation_type", action.ActionType.ToString() },
                                 { "tenant_id", action.TenantId.ToString() },
                                 { "action_status", action.Status.ToString() }
                             }
            };
        }
    }
}
