/*
 * Reports triggered-action outcomes and versioning errors to telemetry through one shared
 * instance. Each method turns its arguments into a name-to-string property dictionary and hands it
 * to TelemetryLogger, either as a named event or as an exception. Properties builds every
 * dictionary and drops any value that is null, so an omitted argument becomes a missing property
 * rather than an empty one. ListItemVersioningError creates a fresh Guid on each call and returns
 * it, so the caller can pass it on as the exception id or parent id of later reports.
 */
using System;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight
{
    /// <summary>
    /// The events part 004's RunTriggeredAction reports about triggered action runs, sent to telemetry
    /// (TelemetryLogger) with their values as properties; the errors get an id that later entries point at.
    /// </summary>
    public sealed class ApplicationEventSource
    {
        /// <summary>
        /// The private constructor makes this the only instance; it holds no state, so every caller
        /// shares it.
        /// </summary>
        public static readonly ApplicationEventSource Log = new ApplicationEventSource();

        private ApplicationEventSource()
        {
        }

        public void TriggeredActionNotAllowedError(string message = null, string exceptionType = null, int triggeredActionId = 0,
            object reason = null, string webUrl = null, Guid? listId = null, string sourceWebUrl = null, Guid? sourceListId = null,
            string actionId = null, string actionType = null, string exception = null, string additionalMessage = null)
        {
            // TriggeredActionId is an int and is always sent, so the default 0 shows up as "0";
            // the nullable values are sent only when given.
            TelemetryLogger.TrackEvent("TriggeredActionNotAllowedError", Properties(
                ("Message", message), ("ExceptionType", exceptionType), ("TriggeredActionId", triggeredActionId.ToString()),
                ("Reason", reason?.ToString()), ("WebUrl", webUrl), ("ListId", listId?.ToString()), ("SourceWebUrl", sourceWebUrl),
                ("SourceListId", sourceListId?.ToString()), ("ActionId", actionId), ("ActionType", actionType),
                ("Exception", exception), ("AdditionalMessage", additionalMessage)));
        }

        public void ActionExecutionSuccess(string actionType, int dbActionId)
        {
            TelemetryLogger.TrackEvent("ActionExecutionSuccess", Properties(("ActionType", actionType), ("DbActionId", dbActionId.ToString())));
        }

        /// <summary>
        /// Reports a versioning error; returns the id the error is reported under.
        /// </summary>
        public Guid ListItemVersioningError(string exception, Guid? sourceListId = null, string sourceWebUrl = null, string webUrl = null,
            string additionalMessage = null, string versionType = null, string targetFieldId = null, string expressionType = null,
            string actionId = null, string quotaExceededType = null, string quotaThresholdType = null)
        {
            var exceptionId = Guid.NewGuid();
            // A null exception text is sent as an empty string, so TrackException always receives
            // a string.
            TelemetryLogger.TrackException(exception ?? string.Empty, Properties(
                ("ExceptionId", exceptionId.ToString()), ("SourceListId", sourceListId?.ToString()), ("SourceWebUrl", sourceWebUrl),
                ("WebUrl", webUrl), ("AdditionalMessage", additionalMessage), ("VersionType", versionType), ("TargetFieldId", targetFieldId),
                ("ExpressionType", expressionType), ("ActionId", actionId), ("QuotaExceededType", quotaExceededType),
                ("QuotaThresholdType", quotaThresholdType)));
            return exceptionId;
        }

        public void TriggeredActionError(string webUrl, Guid? listId, string sourceWebUrl, Guid? sourceListId, string actionId, string actionType,
            int triggeredActionId, string parentExceptionMessageId, Guid exceptionId, Exception exception)
        {
            // Unlike ListItemVersioningError, this method takes the exception id from the caller
            // instead of generating one.
            TelemetryLogger.TrackException(exception, Properties(
                ("WebUrl", webUrl), ("ListId", listId?.ToString()), ("SourceWebUrl", sourceWebUrl), ("SourceListId", sourceListId?.ToString()),
                ("ActionId", actionId), ("ActionType", actionType), ("TriggeredActionId", triggeredActionId.ToString()),
                ("ParentExceptionMessageId", parentExceptionMessageId), ("ExceptionId", exceptionId.ToString())));
        }

        /// <summary>
        /// A later pair with the same name overwrites an earlier one through the indexer instead of
        /// throwing, and no pairs at all give an empty dictionary.
        /// </summary>
        private static Dictionary<string, string> Properties(params (string Name, string Value)[] values)
        {
            var properties = new Dictionary<string, string>();
            foreach (var value in values)
            {
                if (value.Value != null)
                {
                    properties[value.Name] = value.Value;
                }
            }

            return properties;
        }
    }
}
