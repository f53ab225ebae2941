/*
 * Entry points of the actions WebJob: Run on each tick, plus OnStart and OnStop. Run updates the
 * heartbeat at most once per configured interval and checks the running actions. It then loads a
 * batch of actions limited by pool length, priority interval and per-tenant count, and hands it to
 * ActionLockScheduler. Each entry point catches and logs every exception instead of rethrowing.
 * The last heartbeat time is static, shared across calls and guarded by timerLock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using zenririx.SPNotifications.ActionsWebJob;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.DataAccess;
using JobType = zenririx.SPNotifications.DataAccess.Entities.TimerJobsHeartbeat.JobType;

namespace zenririx.SPNotifications.ActionsWebJob
{
    public class Functions
    {
        /// <summary>
        /// Used as the job name in the heartbeat and shutdown telemetry.
        /// </summary>
        public const string JobName = "ExecuteActionsWebJob";
        
        public Functions()
        {
        }

        /// <summary>
        /// Kept in UTC; starting at MinValue makes the first Run call always write a heartbeat.
        /// </summary>
        private static DateTime lastHeartbeatTime = DateTime.MinValue;
        private static readonly object timerLock = new object();

        public static void Run(TextWriter writer)
        {
            try
            {
                var instanceId = AppConfig.TimerJob.InstanceId;

                // The heartbeat and the check of running actions happen before new actions are
                // loaded for this instance.
                UpdateHeartbeatIfTimeElapsed(instanceId);
                CancellationChecker.CheckRunningActions(instanceId);

                using (var unitOfWork = new UnitOfWork())
                {
                    int jobsPoolLength = AppConfig.JobsPoolLenght;
                    int priorityTimeIntervalInMinutes = AppConfig.PriorityTimeIntervalInMinutes;
                    int jobsPerTenant = AppConfig.JobsPerTenant;
                    var actions = unitOfWork.ActionsRepository.Get(jobsPoolLength, priorityTimeIntervalInMinutes, jobsPerTenant);

                    // The scheduler receives the writer and this instance's ID along with the
                    // loaded batch.
                    var scheduler = new ActionLockScheduler(writer, instanceId);
                    scheduler.ScheduleLockedActions(actions);
                }
            }
            catch (Exception ex)
            {
                // Only the message goes to the writer; the full exception goes to telemetry.
                writer.Write("ExecuteActionsWebJob Worker Pool error: {0}", ex.Message);
                TelemetryLogger.TrackException(ex,
                    new Dictionary<string, string>() {
                        {"Time", DateTime.Now.ToString(CultureInfo.InvariantCulture)}
                    });
            }
        }

        public static void OnStart()
        {
            var instanceId = AppConfig.TimerJob.InstanceId;

            try
            {
                // Stays 0 in telemetry if the release was not reached.
                int releasedCount = 0;
                using (var unitOfWork = new UnitOfWork())
                {
                    unitOfWork.TimerJobsHeartbeatRepository.UpdateHeartbeat(instanceId, JobType.ActionsWebJob);
                    // Releases claims held under this instance's ID when the job starts.
                    releasedCount = unitOfWork.ActionsRepository.ReleaseInstanceClaims(instanceId);
                }

                TelemetryLogger.LogWebJobHeartbeat(JobName, 0, instanceId: instanceId);

                TelemetryLogger.TrackEvent("WebJobAlreadyStartedSuccessEvent",
                    new Dictionary<string, string>()
                    {
                        { "ReleasedCount", releasedCount.ToString()},
                        { "InstanceId", instanceId }
                    });

            }
            catch (Exception ex)
            {
                // Start failures are written to the console and telemetry and are not rethrown.
                Console.WriteLine("Cannot start WebJob : " + ex.StackTrace);

                TelemetryLogger.LogWebJobHeartbeatFailed(ex, JobName, instanceId: instanceId);
            }
        }

        public static void OnStop()
        {
            var instanceId = AppConfig.TimerJob.InstanceId;

            try
            {
                using (var unitOfWork = new UnitOfWork())
                {
                    // Mark this instance as offline
                    unitOfWork.TimerJobsHeartbeatRepository.SetOffline(instanceId, JobType.ActionsWebJob);
                }

                TelemetryLogger.LogWebJobShutdown(JobName, instanceId: instanceId);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Cannot stop WebJob : " + ex.StackTrace);

                TelemetryLogger.LogWebJobShutdownFailed(ex, JobName, instanceId: instanceId);
            }
        }

        /// <summary>
        /// The check and the update run under timerLock, so two concurrent calls cannot both write
        /// a heartbeat for the same interval.
        /// </summary>
        static void UpdateHeartbeatIfTimeElapsed(string instanceId)
        {
            lock (timerLock)
            {
                try
                {
                    // Example with HeartbeatTimeSeconds 60: last write at 12:00:00, a call at
                    // 12:00:45 skips and a call at 12:01:00 writes.
                    if ((DateTime.UtcNow - lastHeartbeatTime).TotalSeconds >= AppConfig.TimerJob.HeartbeatTimeSeconds)
                    {
                        using (var unitOfWork = new UnitOfWork())
                        {
                            unitOfWork.TimerJobsHeartbeatRepository.UpdateHeartbeat(instanceId, JobType.ActionsWebJob);
                        }
                        // Set only after a successful update, so a failed write is retried on the
                        // next call.
                        lastHeartbeatTime = DateTime.UtcNow;
                    }
                }
                catch (Exception ex)
                {
                    // The failure is only tracked, so Run goes on to check and schedule actions.
                    TelemetryLogger.TrackException(ex, new TelemetryInfo()
                    {
                        Properties = new Dictionary<string, string>()
                        {
                            { "exceptionType", "WebJobHeartbeatIfTimeElapsedFailed" },
                            { "message", "Update WebJob Heartbeat if time elapsed failed (on timer)." },
                            { "jobType", JobType.ActionsWebJob.ToString() },
                            { "InstanceId", instanceId }
                        }
                    });
                }
            }
        }
    }
}
