namespace zenririx.SPNotifications.Common.Logger
{
    /// <summary>
    /// Names of the properties the actions job adds to a telemetry event about a change log column
    /// or a list item (004's ActionsBatchValueLoader, RecalculateBaseAction); each value is the name.
    /// </summary>
    public static class TelemetryContextKeys
    {
        public const string ChangeLogId = "ChangeLogId";
        public const string ChangeLogColumn = "ChangeLogColumn";
        public const string ChangeLogColumnFieldType = "ChangeLogColumnFieldType";
        public const string ChangeLogColumnListUrl = "ChangeLogColumnListUrl";
        public const string ListItemId = "ListItemId";
    }

    /// <summary>
    /// Names of the metrics the actions job adds to a telemetry event about a batch.
    /// </summary>
    public static class TelemetryProcessKeys
    {
        public const string ItemsCount = "ItemsCount";
    }

    /// <summary>
    /// Names of the events the actions job logs.
    /// </summary>
    public static class TelemetryEvents
    {
        public const string UpdateListItem = "UpdateListItem";
    }
}
