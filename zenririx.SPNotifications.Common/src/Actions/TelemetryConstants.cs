namespace zenririx.SPNotifications.Common.Actions
{
    /// <summary>
    /// Telemetry property names of an action's log entries.
    /// </summary>
    public static class TelemetryConstants
    {
        public const string ActionName = "ActionName";
        public const string ActionId = "ActionId";
        public const string ActionType = "ActionType";
        public const string ActionTenant = "ActionTenant";
        public const string ActionStatus = "ActionStatus";
    }
}
