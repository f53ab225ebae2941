using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Microsoft.SharePoint.Client;

namespace zenririx.SPApps.Common.ServerUtilities.Exceptions
{
    /// <summary>
    /// What part 004's RunTriggeredAction asks of an error before it reports it: whether an HTTP status was
    /// answered somewhere in its chain, and whether SharePoint refused the work over a quota or threshold.
    /// </summary>
    public static class ExceptionHelpers
    {
        /// <summary>
        /// True when the exception or one of its inner exceptions is a web error answered with that status.
        /// </summary>
        public static bool IsHttpExceptionWasThrown(Exception exception, HttpStatusCode statusCode)
        {
            return Chain(exception).OfType<WebException>()
                .Any(e => e.Response is HttpWebResponse response && response.StatusCode == statusCode);
        }

        /// <summary>
        /// The SharePoint error type of a quota refusal in the chain (its type name names a quota), else null.
        /// </summary>
        public static string GetQuotaExceededType(Exception exception)
        {
            return ServerErrorTypeNames(exception).FirstOrDefault(n => n.IndexOf("Quota", StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// The SharePoint error type of a threshold refusal in the chain (throttled query), else null.
        /// </summary>
        public static string GetQuotaThresholdType(Exception exception)
        {
            return ServerErrorTypeNames(exception).FirstOrDefault(n => n.IndexOf("Throttl", StringComparison.OrdinalIgnoreCase) >= 0
                || n.IndexOf("Threshold", StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// The exception and its inner exceptions as text: each one's type and message, then the stack trace
        /// of the outer one.
        /// </summary>
        public static string GetFormatException(this Exception exception)
        {
            if (exception == null)
            {
                return string.Empty;
            }

            var text = new StringBuilder();
            foreach (var e in Chain(exception))
            {
                text.Append(e.GetType().FullName).Append(": ").AppendLine(e.Message);
            }

            text.Append(exception.StackTrace);
            return text.ToString();
        }

        private static IEnumerable<string> ServerErrorTypeNames(Exception exception)
        {
            return Chain(exception).OfType<ServerException>().Select(e => e.ServerErrorTypeName).Where(n => n != null);
        }

        private static IEnumerable<Exception> Chain(Exception exception)
        {
            for (var e = exception; e != null; e = e.InnerException)
            {
                yield return e;
            }
        }
    }
}
