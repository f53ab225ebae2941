/*
 * Drives the WebJob's polling cycle for HTTP-triggered actions and records this instance's
 * liveness. Run refreshes the heartbeat row at most once per configured interval and asks the
 * repository to claim work for the instance. It then hands a non-zero claim count, along with the
 * log writer, to WriterHolder. OnStart writes a heartbeat and calls SetInstanceAllActionsPospone
 * for the instance, reporting the count it returns, and OnStop marks the instance offline.
 * Failures in all three methods are sent to telemetry and not rethrown, so one bad cycle does not
 * stop later calls.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerActions;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.ActionsStorages;
using zenririx.SPApps.Common.ServerActions.ListProvider;
using zenririx.SPApps.Common.ServerActions.Managers;
using zenririx.SPApps.Common.ServerActions.Models;
using zenririx.SPApps.Common.ServerActions.TokenTranslatorsProviders;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.Common.Connectors;
using zenririx.SPNotifications.Common.TriggeringActions.Logger;
using zenririx.SPNotifications.DataAccess;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;

namespace zenririx.SPNotifications.HttpTriggerWebJob
{
    public class Functions
    {
        /// <summary>
        /// Job name sent with the heartbeat-failure and shutdown telemetry.
        /// </summary>
        public const string JobName = "zenririxHttpTriggerWebJob";
        /// <summary>
        /// Time of the last heartbeat that Run wrote in this process. It is shared by all calls and
        /// guarded by HeartbeatSyncLock, and its MinValue start makes the first Run always write
        /// one.
        /// </summary>
        private static DateTime _lastHeartbeat = DateTime.MinValue;
        private static readonly object HeartbeatSyncLock = new object();

        public static void Run(TextWriter log)
        {
            try
            {
                var instanceId = AppConfig.TimerJob.InstanceId;

                // Update heartbeat
                using (var unitOfWork = new UnitOfWork())
                {
                    // The lock makes the check and the write of _lastHeartbeat one step, so
                    // concurrent Run calls in the same process write at most one heartbeat per
                    // interval.
                    lock (HeartbeatSyncLock)
                    {
                        try
                        {
                            // The setting is parsed on every call. A missing or non-numeric value
                            // throws, is reported below, and no heartbeat is written. For example,
                            // with an interval of 60 and a last write at 10:00:00, a call at
                            // 10:00:45 sees 45 seconds and skips the write, while a call at
                            // 10:01:00 writes.
                            var updateIntervalInSecond = int.Parse(ConfigurationManager.AppSettings["OnNewRecordsHeartbeatIntervalInSecond"]);
                            if ((DateTime.UtcNow - _lastHeartbeat).TotalSeconds >= updateIntervalInSecond)
                            {
                                unitOfWork.TimerJobsHeartbeatRepository.UpdateHeartbeat(instanceId, DataAccess.Entities.TimerJobsHeartbeat.JobType.HTTPTriggerJob);
                                // The time is stamped only after UpdateHeartbeat returns, so a
                                // failed write is tried again on the next Run instead of waiting a
                                // full interval.
                                _lastHeartbeat = DateTime.UtcNow;
                            }
                        }
                        catch (Exception ex)
                        {
                            TelemetryLogger.TrackException(ex, new TelemetryInfo
                            {
                                Properties = new Dictionary<string, string>()
                            {
                                { "srv", "authentication"},
                                { "usr", "job"},
                                { "JobType", DataAccess.Entities.TimerJobsHeartbeat.JobType.HTTPTriggerJob.ToString()},
                                { "instance", instanceId},
                            }
                            });
                            //Eat exceptions
                        }
                    }
                }

                // Pick a number of jobs to execute
                int jobsPerTenant = AppConfig.JobsPerTenant;
                // count stays 0 if claiming throws, which skips execution for this cycle.
                int count = 0;
                TelemetryInfo telemetryInfo;
                try
                {
                    using (var unitOfWork = new UnitOfWork())
                    {
                        // ClaimNext gets the per-tenant job limit, this instance's id and the
                        // thread limit. Its return value is what gets passed on as the amount of
                        // work to run.
                        count = unitOfWork.HttpTriggerActionsRepository.ClaimNext(jobsPerTenant, instanceId, AppConfig.TAMaxThreadsCount);
                    }
                }
                catch (Exception ex)
                {
                    telemetryInfo = new TelemetryInfo
                    {
                        Properties = new Dictionary<string, string>() { { "srv", "authentication" }, { "usr", "job" }, { "instance", instanceId } }
                    };
                    TelemetryLogger.TrackException(ex, telemetryInfo);
                }

                // Execute the picked actions
                if (count != 0)
                {
                    // ClaimNext returns the id of the action it claimed; it runs in the background as
                    // Functions.2.cs hands it on (Runner.cs, the older copy, loads what 011 does not have).
                    new WriterHolder(log).RunInBackground(count);
                }
            }
            catch (Exception ex)
            {
                // Any failure not handled above, including one thrown by WriterHolder, ends up
                // here. It is written to the job log without a trailing newline and tracked with
                // the local time in invariant format.
                log.Write("Ex: {0}", ex.Message);
                TelemetryLogger.TrackException(ex, new Dictionary<string, string>() { { "Run", DateTime.Now.ToString(CultureInfo.InvariantCulture) } });
            }
        }

        public static void OnStart()
        {
            var instanceId = AppConfig.TimerJob.InstanceId;
            try
            {
                int count = 0;
                using (var unitOfWork = new UnitOfWork())
                {
                    // The heartbeat is written before SetInstanceAllActionsPospone and in the same
                    // unit of work, so a failure in the second call comes after the heartbeat
                    // update.
                    unitOfWork.TimerJobsHeartbeatRepository.UpdateHeartbeat(instanceId, DataAccess.Entities.TimerJobsHeartbeat.JobType.HTTPTriggerJob);
                    count = unitOfWork.HttpTriggerActionsRepository.SetInstanceAllActionsPospone(instanceId);
                }
                // The count that SetInstanceAllActionsPospone returns is reported with the
                // heartbeat. If either repository call throws, the failed-heartbeat event is
                // logged instead.
                TelemetryLogger.LogWebJobHeartbeat("zenririxHttpTriggerWebJob", count, instanceId);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Heartbeat failed\n" + ex.StackTrace);
                TelemetryLogger.LogWebJobHeartbeatFailed(ex, JobName, instanceId);
            }

        }

        public static void OnStop()
        {
            var instanceId = AppConfig.TimerJob.InstanceId;
            try
            {
                using (var unitOfWork = new UnitOfWork())
                {
                    // Marks this instance's HTTP trigger heartbeat record as offline. On failure,
                    // the shutdown-failed event is logged instead of the shutdown event.
                    unitOfWork.TimerJobsHeartbeatRepository.SetOffline(instanceId, DataAccess.Entities.TimerJobsHeartbeat.JobType.HTTPTriggerJob);
                }

                TelemetryLogger.LogWebJobShutdown(JobName, instanceId);
            }
            catch (Exception ex)
            {
                Console.WriteLine("OnStop failed\n" + ex.StackTrace);
                TelemetryLogger.LogWebJobShutdownFailed(ex, JobName, instanceId);
            }
        }
    }
}
