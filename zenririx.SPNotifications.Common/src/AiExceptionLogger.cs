/*
 * Sends each unhandled Web API exception to Application Insights telemetry, tagged with the
 * request URL and body. If gathering those fails, it tracks the exception with the URL only and
 * tracks the failure as a second exception.
 */
using System;
using System.Collections.Generic;
using System.Web.Http.ExceptionHandling;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;

namespace zenririx.SPNotifications.Common
{
    /// <summary>
    /// Exception logger. All exceptions stack will be logged
    /// </summary>
    public class AiExceptionLogger : ExceptionLogger
    {
        /// <summary>
        /// Logs the specified event context
        /// </summary>
        /// <param name="context">The event context</param>
        public override void Log(ExceptionLoggerContext context)
        {
            if (context != null && context.Exception != null)
            {
                var ex = context.Exception;
                try
                {
                    // Reading the body blocks on .Result. A failure while building these
                    // properties, such as a failed read, falls through to the catch.
                    var properties = new Dictionary<string, string>()
                    {
                        {"Url",context.Request.RequestUri.ToString()},
                        {"RequestBody",context.Request.Content.ReadAsStringAsync().Result}
                    };
                    TelemetryLogger.TrackException(ex, properties);
                }
                catch (Exception e)
                {
                    // The original exception is still tracked here, with the URL only.
                    TelemetryLogger.TrackException(ex, new Dictionary<string, string>()
                    {
                        {"Url",context.Request.RequestUri.ToString()}
                    });
                    // The read failure is tracked on its own, with an Info note saying it came
                    // from logging the body.
                    TelemetryLogger.TrackException(e, new Dictionary<string, string>()
                    {
                        {"Url",context.Request.RequestUri.ToString()}, {"Info","Trying to log the request body"}
                    });
                }
            }

            // Also runs when the context or its exception is null.
            base.Log(context);
        }
    }
}
