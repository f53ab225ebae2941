/*
 * Handles one trigger of the web job by refreshing this executor's heartbeat at most once per
 * configured interval and then claiming a batch of pending HTTP-triggered actions. The claim runs
 * in its own serializable transaction, and any claimed actions are started in the background. The
 * executor id comes from an environment variable, with a default used when it is absent. The last
 * heartbeat time lives in a static field guarded by a lock, so every call in the process shares
 * it. Heartbeat and claim failures are each sent to telemetry without ending the method, and other
 * failures go to the job output and to telemetry.
 */
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.TimerJobsHeartbeat;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.DataAccess.Entities.ExecutorsHeartbeat;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.Common.Exceptions;
using zenririx.SPNotifications.Common.TriggeringActions;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Transactions;
using zenririx.SPNotifications.DataAccess.Entities.ExecutionsHistory;
using zenririx.SPNotifications.Common.TriggeringActions.TriggeredActions.TriggeredActionsUtilityHelpers;
using zenririx.SPNotifications.Common.TriggeringActions.TriggeredActions;

namespace zenririx.SPNotifications.HttpTriggerWebJob
{
    public class Functions
    {
        //in memory LastExecutionTime for one job so it don't update DB with every execution
        static DateTime HeartbeatLastTriggerJobTime = DateTime.MinValue;

        private static readonly object ObjLock = new object();

        /// <summary>
        /// this method is called when Web Job is triggered
        /// </summary>
        public static void Run(TextWriter writer)
        {
            try
            {
                //Get the ExecutorId from environment
                string executorId = Environment.GetEnvironmentVariable(WebJobConstants.ExecutorId) ?? WebJobConstants.DefaultExecutorId;

                int retrivedActionsCount;

                using (var DAL = new UnitOfWork())
                {
                    try
                    {
                        // The lock makes reading the last time, updating the database and storing
                        // the new time a single step across threads, so two concurrent triggers
                        // cannot both pass the check.
                        lock (ObjLock)
                        {
                            var timerJobTimeoutDiff = DateTime.UtcNow - HeartbeatLastTriggerJobTime;

                            // Parsed on every call. A missing or non-numeric setting throws here,
                            // and the catch below handles it, so the heartbeat is skipped for this
                            // call.
                            int updateThreshold = int.Parse(ConfigurationManager.AppSettings[WebJobConstants.AppSettingTimerJobLastActiveUpdateThreshold]);

                            // Example: with a threshold of 60 and the last update 45 seconds ago,
                            // nothing is written; at 60 seconds or more the row is updated and the
                            // timer restarts.
                            if (timerJobTimeoutDiff.TotalSeconds >= updateThreshold)
                            {
                                DAL.TimerJobsHeartbeatRepository.UpdateHeartbeat(executorId, TimerJobsHeartbeat.JobType.HttpTriggerExecutor);
                                HeartbeatLastTriggerJobTime = DateTime.UtcNow;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A heartbeat failure is only logged, and the method still goes on to
                        // claim actions.
                        TelemetryInfo telemetryInfo = new TelemetryInfo()
                        {
                            Properties = new Dictionary<string, string>
                            {
                                { WebJobConstants.AIParameter_Exception, WebJobConstants.AIParameter_TimerJobTimeoutUpdateFailed },
                                { WebJobConstants.AIParameter_Operation, WebJobConstants.AIParameter_HeartbeatUpdate },
                                { LoggerData.JobType, TimerJobsHeartbeat.JobType.HttpTriggerExecutor.ToString()},
                                { WebJobConstants.ExecutorId, executorId}
                            }
                        };

                        TelemetryLogger.TrackException(ex, telemetryInfo);
                    }
                }

                int jobsPerTenant = AppConfig.JobsPerTenant;

                // Reset to zero so that if the claim throws before Get returns, no background run
                // starts.
                retrivedActionsCount = 0;

                var option = new TransactionOptions()
                {
                    IsolationLevel = IsolationLevel.Serializable
                };

                try
                {
                    // RequiresNew gives the claim its own transaction, separate from any ambient
                    // one. The retrieval and the in-progress marks commit together only when
                    // Complete is reached, and disposing the scope without it rolls them back.
                    using (var scope = new TransactionScope(TransactionScopeOption.RequiresNew, option))
                    {
                        using (var UOW = new UnitOfWork())
                        {
                            // Get is given the per-tenant job count, this executor's id and the
                            // maximum thread count, and it returns the number of actions
                            // retrieved. That number is then used both to mark the actions and to
                            // run them.
                            retrivedActionsCount = UOW.HttpTriggerActionsRepository.Get(jobsPerTenant, executorId, AppConfig.TAMaxThreadsCount);

                            if (retrivedActionsCount != 0)
                            {
                                UOW.HttpTriggerActionsRepository.MarkInProgress(retrivedActionsCount, executorId);
                                UOW.Save();
                            }

                            // Complete is reached even when nothing was retrieved, which commits
                            // an empty transaction.
                            scope.Complete();
                        }
                    }
                }
                catch (Exception ex)
                {
                    TelemetryInfo telemetryInfo = new TelemetryInfo
                    {
                        Properties = new Dictionary<string, string>
                            {
                                { WebJobConstants.AIParameter_Exception, WebJobConstants.AIParameter_ExecutorRetrievalRunspaceFailed },
                                { WebJobConstants.ExecutorId, executorId}
                            }
                    };

                    TelemetryLogger.TrackException(ex, telemetryInfo);
                }

                if (retrivedActionsCount != 0)
                {
                    WriterHolder actionsExecutor = new WriterHolder(writer);

                    // Reached only when the claim reported at least one action, and the count and
                    // the job's writer are all that the background run receives.
                    actionsExecutor.RunInBackground(retrivedActionsCount);
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the two inner handlers, such as opening the first unit
                // of work or starting the background run, and stamps them with local time in
                // invariant format.
                writer.Write(WebJobConstants.AIParameter_DBTableName, ex.Message);

                TelemetryLogger.TrackException(ex, new Dictionary<string, string>() { { WebJobConstants.TimeStamp, DateTime.Now.ToString(CultureInfo.InvariantCulture) } });
            }
        }
    }
}
