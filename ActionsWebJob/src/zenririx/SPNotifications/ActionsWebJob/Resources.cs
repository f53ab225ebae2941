namespace zenririx.SPNotifications.ActionsWebJob
{
    /// <summary>
    /// Texts and formats of the actions job (the resources the first commit does not carry), written
    /// from their callers.
    /// </summary>
    public static partial class Resources
    {
        /// <summary>
        /// The value of an action's lock on a list: tenant id and list URL, as
        /// ActionIdentityProvider.GenerateLockId writes it when the action is queued.
        /// </summary>
        public const string AD_SiteCollectionListUrlsFormat = "{0}#{1}";

        /// <summary>
        /// Paging position after the given item id (SharePoint's ListItemCollectionPosition).
        /// </summary>
        public const string UI_ItemCollectionPosition = "Paged=TRUE&p_ID={0}";

        public const string UI_LogEvent_Starting_Delete = "Starting delete";
        public const string UI_LogEvent_Finished_Delete = "Finished delete";

        public static class ActionsWebJobResource
        {
            public const string DisallowedActionRecalculationExceptionMessage = "Reason: ";
            public const string DisallowedActionRecalculationExceptionDefaultMessage = "Item was recalculated and will not be processed by this action";
        }

        public static class ListItemVersioningResources
        {
            /// <summary>{0}: the item the run started from, {1}: the last item saved.</summary>
            public const string NoProgressMessage = "The initialization made no progress: it started after item {0} and the last saved item is {1}.";
        }

        public static class TriggeredActionsResource
        {
            public const string SkipedInDisabledMessage = "the triggered action is disabled";
            public const string SkipedInDisablingMessage = "the triggered action is being disabled";
            public const string SkipedInitializationNotCompletedMessage = "the initialization of the triggered action is not completed";
            public const string SkipedRunTriggeredActionDefaultMessage = "The run of the triggered action was skipped";
            public const string SkipedRunTriggeredActionMessage = "The run of the triggered action was skipped: ";
            public const string HistoryTitle = "Triggered action";
            public const string InvalidFormatOfLockId = "Invalid format of the lock id: ";
            public const string TriggeredActionsNotFoundError = "No triggered actions found for the list: ";
        }
    }
}
