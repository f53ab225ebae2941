using zenririx.SPApps.Common.ServerUtilities;
using System;

namespace zenririx.Common.ServiceData.Diagnostics
{
    /// <summary>
    /// StringValue gives the text form of each level; None maps to an empty string.
    /// </summary>
    public enum LogType
    {
        [StringValue("")]
        None = 0,
        [StringValue("Progress")]
        Progress = 1,
        [StringValue("Completed")]
        Completed = 2,
        [StringValue("Error")]
        Error = 3,
        [StringValue("Warning")]
        Warning = 4,
        [StringValue("Rejected")]
        Rejected = 5,
        [StringValue("Skipped")]
        Skipped = 7,

        // The names the history loggers, the action log scopes and the API read and write for
        // the levels above (one value, several names).
        Nothing = None,
        UNDEFINED = None,
        TASK_STARTED = Progress,
        Interrupted = Progress,
        Success = Completed,
        COMPLETED = Completed,
        EXECUTION_OK = Completed,
        ERROR = Error,
        EXECUTION_ERROR = Error,
        failed = Error,
        EXECUTION_WARNING = Warning,
        EXECUTION_SKIPPED = Skipped,
        [StringValue("Diagnostic")]
        Diagnostic = 6
    }
}
