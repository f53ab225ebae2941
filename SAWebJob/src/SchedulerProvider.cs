/*
 * Holds a single process-wide Quartz scheduler in a static field. GetOrCreateSchedulerAsync builds
 * it from the given properties on first use and makes sure it is started, letting only one caller
 * through at a time via a one-slot semaphore. GetSchedulerAsync only returns the stored instance.
 */
using Quartz;
using Quartz.Impl;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;

internal sealed class SchedulerProvider
{
    private static IScheduler Scheduler;
    private static readonly SemaphoreSlim SemaphoreSlim = new SemaphoreSlim (1, 1);

    public static async Task<IScheduler> GetOrCreateSchedulerAsync (NameValueCollection properties) {
        await SemaphoreSlim.WaitAsync ();
        try {
            // The properties matter only on the first call; later calls reuse the existing
            // scheduler and ignore them.
            if (Scheduler == null) {
                ISchedulerFactory schedulerFactory = new StdSchedulerFactory(properties);
                Scheduler = await schedulerFactory.GetScheduler ();
            }

            if (!Scheduler.IsStarted) {
                await Scheduler.Start ();
            }

            return Scheduler;
        }
        finally {
            SemaphoreSlim.Release ();
        }
    }

    /// <summary>
    /// Takes no lock and never creates a scheduler, so it returns whatever
    /// GetOrCreateSchedulerAsync stored.
    /// </summary>
    public static async Task<IScheduler> GetSchedulerAsync (bool start = false) {
        if (start && !Scheduler.IsStarted) {
            await Scheduler.Start ();
        }

        return Scheduler;
    }

    private static void TrackException (string operation, Exception ex) => TelemetryLogger.TrackException (
        ex,
        new Dictionary<string, string> () { { "Operation" , operation } }
    ); 
}
