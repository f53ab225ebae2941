using System;

namespace zenririx.SPApps.Common.ServerActions.ActionsRunner
{
    /// <summary>
    /// A failure of a step while the runner executes a flow (its name also prefixes the telemetry
    /// events the steps send about such failures).
    /// </summary>
    public class ActionsRunnerException : Exception
    {
        public ActionsRunnerException(string message) : base(message)
        {
        }

        public ActionsRunnerException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
