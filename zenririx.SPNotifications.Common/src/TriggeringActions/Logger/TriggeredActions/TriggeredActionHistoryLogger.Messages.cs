using System;
using zenririx.Common.ServiceData.Diagnostics;
using zenririx.SPApps.Common.ServerActions;
using zenririx.SPNotifications.DataAccess.Entities.History;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;

namespace zenririx.SPNotifications.Common.TriggeringActions.Logger.TriggeredActions
{
    /// <summary>
    /// Level of a message part 004's RunTriggeredAction writes to a triggered action's history.
    /// </summary>
    public enum TraceMessageLevel
    {
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// What part 004's RunTriggeredAction calls on a triggered action's history logger beside the
    /// IActionHistoryLogger members.
    /// </summary>
    public partial class TriggeredActionHistoryLogger
    {
        /// <summary>
        /// Records the run as failed with the exception's message (IActionHistoryLogger.LogFailed).
        /// </summary>
        public void LogFailed(Exception exception)
        {
            ((IActionHistoryLogger)this).LogFailed(exception);
        }

        /// <summary>
        /// Adds one history entry of its own for the triggered action, titled title, holding the message
        /// (as the entry's message); an Error level makes it an error entry, other levels a completed one.
        /// </summary>
        public void LogMessageToHistory(string message, TraceMessageLevel level, string title, int triggeredActionId)
        {
            var now = DateTime.UtcNow;
            var entry = CreateLogEntry();
            entry.AttemptNumber = GenerateNextAttemptNumber();
            entry.ActionName = title;
            entry.StartTime = now;
            entry.FinishTime = now;
            entry.ExecutionTime = 0;
            entry.LogType = level == TraceMessageLevel.Error ? LogType.ERROR : LogType.COMPLETED;
            entry.DataJSON = new HistoryLogJsonDataModel { ErrorMessage = message }.Serialize();
            AddLog(entry);
        }
    }

    /// <summary>
    /// History logger part 004's RunTriggeredAction uses to record that a triggered action's run ended well.
    /// </summary>
    public class SuccessTriggeredActionHistoryLogger : TriggeredActionHistoryLogger
    {
        public SuccessTriggeredActionHistoryLogger(TriggeredAction action) : base(action)
        {
        }

        /// <summary>
        /// Writes one completed history entry for the run (started and completed now).
        /// </summary>
        public void LogSucceeded()
        {
            IActionHistoryLogger logger = this;
            logger.LogStarted();
            logger.LogCompleted();
        }
    }
}
