/*
 * Entry point of the clean-up job: it opens one unit of work, runs each cleaner returned by the
 * locator against it in turn, and logs start and end events with the local time. A failure in one
 * cleaner is logged with that cleaner's name and does not stop the rest. A failure outside that
 * loop is written to the supplied writer and logged.
 */
using System;
using System.Globalization;
using System.IO;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;

namespace zenririx.SPNotifications.CleanUpWebJob
{
    public class Functions
    {
        public static void Run(TextWriter writer)
        {
            try
            {
                using (var uow = new DataAccess.UnitOfWork())
                {
                    TelemetryInfo telemetryInfo = new TelemetryInfo()
                    {
                        Properties = { { "Time", DateTime.Now.ToString(CultureInfo.InvariantCulture) } }
                    };

                    TelemetryLogger.TrackEvent("WebJob start", telemetryInfo);

                    NightTimeProviderLocator cleanerCollector = new NightTimeProviderLocator();

                    // Every cleaner gets the same UnitOfWork instance, which is disposed only when
                    // the using block ends.
                    foreach (CleanupJobBase cleanerInstance in cleanerCollector.FindNightTimeProviders())
                    {
                        try
                        {
                            cleanerInstance.Run(uow);
                        }
                        catch (Exception ex)
                        {
                            TelemetryLogger.TrackException(ex, new TelemetryInfo
                            {
                                Properties = { { "Runner Instance", cleanerInstance.ToString() } }
                            });
                        }
                    }

                    // Reuses the start event's property set, so the end event differs only in its
                    // Time value.
                    telemetryInfo.Properties["Time"] = DateTime.Now.ToString(CultureInfo.InvariantCulture);

                    TelemetryLogger.TrackEvent("WebJob end", telemetryInfo);
                }
            }
            catch (Exception e)
            {
                // Reached when creating the unit of work or locator, telemetry, or disposal
                // throws.
                writer.Write("An exception was occured in webjob {0}.", e.Message);

                var telemetryInfo = new TelemetryInfo();
                telemetryInfo.Properties["Time"] = DateTime.Now.ToString(CultureInfo.InvariantCulture);
                TelemetryLogger.TrackException(e, telemetryInfo);
            }
        }
    }
}
