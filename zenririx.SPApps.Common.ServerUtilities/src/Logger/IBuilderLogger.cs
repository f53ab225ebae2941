/*
 * Contract for logging plain string messages at error, warning, success and general levels.
 */
namespace zenririx.SPApps.Common.ServerUtilities.Logger
{
    public interface IBuilderLogger
    {

        void LogError(string message);

        void LogWarning(string message);

        void LogSuccess(string message);

        void LogMessage(string message);
    }
}
