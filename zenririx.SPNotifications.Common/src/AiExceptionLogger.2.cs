/*
 * Web API exception logger that sends each unhandled exception to the telemetry logger, together
 * with the request URI and the request body. If building those properties or sending them fails,
 * it sends the exception again with a fixed note in place of the body. In every case it then
 * passes the context on to the base logger.
 */
namespace zenririx.SPNotifications.Common
{
    using System;
    using System.Collections.Generic;
    using System.Web.Http.ExceptionHandling;

    using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;

    public class AiExceptionLogger : ExceptionLogger
    {
        public override void Log(ExceptionLoggerContext context)
        {
            if (context != null && context.Exception != null)
            {
                var exceptionToTrack = context.Exception;

                try
                {
                    // The body is read synchronously through Result, because Log is not
                    // asynchronous.
                    var properties = new Dictionary<string, string>() {
                        {"Request", context.Request.RequestUri.ToString()},
                        {"RequestBody", context.Request.Content.ReadAsStringAsync().Result}
                    };

                    TelemetryLogger.TrackException(exceptionToTrack, properties);
                }
                catch (Exception ex)
                {
                    // This is reached when reading the request or tracking the first time throws.
                    // The same exception is still recorded, with a placeholder body text.
                    TelemetryLogger.TrackException(
                        exceptionToTrack,
                        new Dictionary<string, string>()
                            {
                                { "Request", context.Request.RequestUri.ToString() },
                                { "RequestBody", "Failed to read request body" }
                            });
                }
            }

            // This runs even when the context or its exception is null, so base handling is never
            // skipped.
            base.Log(context);
        }
    }
}
