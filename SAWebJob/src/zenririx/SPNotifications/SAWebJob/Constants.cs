namespace zenririx.SPNotifications.SAWebJob
{
    /// <summary>
    /// Names of the Quartz jobs and triggers of scheduled actions and the telemetry names of this job,
    /// written from their callers (AddScheduledAction, BaseDeleteScheduledAction, GroupJobDeleter).
    /// A scheduled action's job and trigger groups are the prefix plus the action id, so GroupJobDeleter
    /// finds every job of one action by its group.
    /// </summary>
    internal static class Constants
    {
        // "Group." as the other copy of the deleter (JobGroupDeleter in Actions/AddScheduledAction.2.cs) writes it.
        internal const string QUARTZ_JOB_GROUP_NAME_PREFIX = "Group.";
        internal const string QUARTZ_JOB_NAME_PREFIX = "Job.";
        internal const string QUARTZ_TRIGGER_NAME_PREFIX = "Trigger.";
        internal const string QUARTZ_TRIGGER_GROUP_NAME_PREFIX = "TriggerGroup.";

        // Job data key of the job configuration (XML of QuartzJobConfiguration).
        internal const string QUARTZ_JOB_CONFIGURATION_ID_KEY = "QuartzJobConfiguration";

        // "L" (last) in a SharePoint cron expression, which the job replaces.
        internal const string CRONEXPRESSION_LAST_DAY = "L";

        internal const string SA_SCHEDULE_EVENT_NAME = "SAWJ: Schedule";
        internal const string SA_DELETE_EVENT_NAME = "SAWJ: Delete";
        internal const string SA_ID_PROPERTY = "ScheduledActionId";
        internal const string HISTORY_LOG_ID_PROPERTY = "HistoryLogId";
        internal const string HISTORY_LOG_ID_SA = "SA";
        internal const string CRON_EXPRESSION_PROPERTY = "CronExpression";
        internal const string CONFIGURATION_QUARTZ_JOB_PROPERTY = "QuartzJobConfiguration";
    }

    /// <summary>
    /// Keys of a scheduled action queue message's data, shared by the sender (ScheduledActionsMessageProvider,
    /// used by the API) and the receiver (ScheduledActionMessageHandler).
    /// </summary>
    public static class MessageAttribues
    {
        public const string ActionId = "ActionId";
    }
}
