namespace zenririx.SPNotifications.Common.Models.Const
{
    /// <summary>
    /// The labels of a notification mail's substitution rows (and of its telemetry when sending fails).
    /// </summary>
    public static class NotificationTemplateConst
    {
        public const string TriggeredActionTitle = "Title";
        public const string CronText = "Schedule";
        public const string WebUrl = "Web URL";
        public const string ListUrl = "List URL";
        public const string TargetColumnName = "Target column";
        public const string DeactivationError = "Reason";
        public const string SendingNotification = "Sending notification";
        public const string Destination = "Destination";
    }
}
