/*
 * The job host calls Run, which takes a database application lock named for the clean-up job and
 * logs an AlreadyRunning event and exits if the lock is not obtained. Otherwise it runs each
 * provider from CleanupJobRegistry in turn on one shared UnitOfWork and records start and end
 * times in telemetry. A provider's exception is tracked with the provider's name, and the
 * remaining providers still run. Any other exception is written to the host's writer and tracked.
 */
using System;
using System.Globalization;
using System.IO;
using zenririx.Common.Queue.QueueMessage;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.Common.Messages;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.WebJob.QueueMessages.Providers;

namespace zenririx.SPNotifications.CleanUpWebJob
{
    /// <summary>
    /// This job runs the registered clean-up jobs.
    /// </summary>
    public class Functions
    {
        /// <summary>
        /// This method will be invoked by job host
        /// </summary>
        public static void Run(TextWriter writer)
        {
            try
            {

                // TryAcquire yields null when the lock is not obtained, and using accepts a null
                // resource. A non-null lock is released when the block exits, including on the
                // early return.
                using (var appLock = DatabaseAppLock.TryAcquire(DataAccessConstants.CleanUpWebJobAppName))
                {

                    // The unit of work is created before the null check, so the finally block
                    // disposes it on every path, including the AlreadyRunning exit.
                    var unitOfWork = new UnitOfWork();
                    try
                    {
                        if (appLock == null)
                        {
                            TelemetryLogger.TrackEvent("CleanUpWebJob.AlreadyRunning", new TelemetryInfo
                            {
                                Properties =
                                {
                                    {"WebJobInvocationReason", "Schedule"}
                                }
                            });

                            return;
                        }
                        // The same TelemetryInfo is reused for the finish event, so
                        // ActionsFinished carries both StartTime and EndTime.
                        var properties = new TelemetryInfo
                        {
                            Properties =
                                            {
                                                {"StartTime", DateTime.Now.ToString(CultureInfo.InvariantCulture)}
                                            }
                        };

                        // string.Format with no arguments returns the event name unchanged.
                        TelemetryLogger.TrackEvent(string.Format("CleanUpWebJob.ActionsStarted"),
                           properties);

                        var providersExecutor = new CleanupJobRegistry();
                        // All providers run in registry order on the same UnitOfWork instance.
                        foreach (var provider in providersExecutor.GetProviders())
                        {
                            try
                            {

                                provider.Run(unitOfWork);

                            }
                            catch (Exception e)
                            {
                                TelemetryLogger.TrackException(e, new TelemetryInfo
                                {
                                    Properties =
                                        {
                                            { "ProviderType", provider.ToString() }
                                        }
                                });
                            }



                        }
                        // EndTime is only set once the loop finishes. Provider failures are caught
                        // inside the loop, so they do not prevent it.
                        properties.Properties["EndTime"] = DateTime.Now.ToString(CultureInfo.InvariantCulture);
                        TelemetryLogger.TrackEvent("CleanUpWebJob.ActionsFinished",
                                                   properties);
                    }

                    finally
                    {
                        unitOfWork.Dispose();
                    }

                }

            }
            catch (Exception ex)
            {
                writer.Write("Exception is {0}", ex.Message);
                var properties = new TelemetryInfo();
                // This telemetry holds only an EndTime, because the StartTime properties exist
                // only inside the lock block.
                properties.Properties["EndTime"] = DateTime.Now.ToString(CultureInfo.InvariantCulture);
                TelemetryLogger.TrackException(ex, properties);
            }

        }
    }
}
