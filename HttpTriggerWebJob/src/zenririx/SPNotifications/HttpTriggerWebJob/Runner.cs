/*
 * Loads the HTTP-triggered actions held for this instance, runs them concurrently and writes each
 * outcome back to storage. LaunchActions calls PickActions, which reads the actions and their
 * actions trees in one unit of work. RunActions then executes each action through
 * TriggeredActionExecutor and keeps the shared running-thread counter raised while it runs. Each
 * status update uses its own unit of work, so one failed update does not affect the others. A
 * picking error ends the call and is logged, while an error during execution is logged and the
 * action's status is updated with false.
 */
using zenririx.SPApps.Common.ServerActions;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.ActionsStorages;
using zenririx.SPApps.Common.ServerActions.ListProvider;
using zenririx.SPApps.Common.ServerActions.Managers;
using zenririx.SPApps.Common.ServerActions.Models;
using zenririx.SPApps.Common.ServerActions.TokenTranslatorsProviders;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerExpressions.ActionsStorages;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.CSOM;
using zenririx.CSOM.ListProviders;
using zenririx.PartnerPortal.Connectors.ConnectorData;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.Common.Connectors;
using zenririx.SPNotifications.Common.TriggeringActions;
using zenririx.SPNotifications.Common.TriggeringActions.Logger.TriggeredActions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace zenririx.SPNotifications.HttpTriggerWebJob
{
    class Runner
    {
        /// <summary>
        /// Job log writer that receives the pick summary and LaunchActions errors.
        /// </summary>
        TextWriter logger;

        public Runner(TextWriter log)
        {
            logger = log;
        }
        public void LaunchActions(int count)
        {
            var instanceId = AppConfig.TimerJob.InstanceId;
            // This value is only read for the log lines. The parallelism in RunActions comes from
            // HTTPActionsMaxThreadsCount instead.
            int maxThreads = AppConfig.TAMaxThreadsCount;
            try
            {
                List<HttpTriggeredActionRunInfo> httpTriggeredActions = PickActions(count);
                if (httpTriggeredActions.Count > 0)
                {
                    logger.Write("Picked {3} HTTP TRIGGER actions for instance {0}. [max threads: {2}, thread active: {1}]\n", AppConfig.TimerJob.InstanceId, Common.RunningHttpTriggerThreadsCounter.InProgressActionsCount, maxThreads, httpTriggeredActions.Count);
                    RunActions(httpTriggeredActions);
                }
                else
                {
                    logger.Write("No HTTP TRIGGER actions for instance {0}. [max threads: {2}, thread active: {1}]\n", AppConfig.TimerJob.InstanceId, Common.RunningHttpTriggerThreadsCounter.InProgressActionsCount, maxThreads, httpTriggeredActions.Count);
                }
            }
            catch (Exception ex)
            {
                // A failure while loading any action's tree ends up here, so none of the actions
                // picked in this call are run.
                logger.Write("LaunchActions ex: {0}\n", ex.Message);
                TelemetryInfo telemetryInfo = new TelemetryInfo
                {
                    Properties = new Dictionary<string, string> { { "srv", "authentication" }, { "usr", "job" }, { "instance", instanceId } }
                };
                TelemetryLogger.TrackException(ex, telemetryInfo);
            }
        }

        private List<HttpTriggeredActionRunInfo> PickActions(int count)
        {
            var triggeredActionRunInfos = new List<HttpTriggeredActionRunInfo>();

            using (var unitOfWork = new UnitOfWork())
            {
                // Reads actions for this instance's id, passing count as the requested number.
                var triggeredActions = unitOfWork.HttpTriggerActionsRepository.GetForProcessing(AppConfig.TimerJob.InstanceId, count);

                foreach (var triggeredAction in triggeredActions)
                {
                    try
                    {
                        var triggeredActionAppsActionsTrees = unitOfWork.ActionsTreeRepository.GetTriggeredActionAppsActionsTrees(triggeredAction.Id);
                        var triggeredActionRunInfo = new HttpTriggeredActionRunInfo(triggeredAction, triggeredActionAppsActionsTrees);

                        triggeredActionRunInfos.Add(triggeredActionRunInfo);
                    }
                    catch (Exception e)
                    {
                        // The stack trace is saved on the failing action before the rethrow. The
                        // rethrow abandons the whole batch, including the actions already added to
                        // the list.
                        unitOfWork.HttpTriggerActionsRepository.UpdateActionErrorInfo(triggeredAction, e.StackTrace);
                        throw;
                    }
                }

                return triggeredActionRunInfos;
            }
        }
        private void RunActions(List<HttpTriggeredActionRunInfo> triggeredActionRunInfos)
        {
            // This call blocks until all iterations finish and runs at most
            // HTTPActionsMaxThreadsCount bodies at once. Each body owns its executor and its own
            // unit of work.
            Parallel.ForEach(triggeredActionRunInfos, new ParallelOptions() { MaxDegreeOfParallelism = AppConfig.HTTPActionsMaxThreadsCount }, app =>
            {
                var instanceId = AppConfig.TimerJob.InstanceId;
                // The executor uses the queue's InitSPWebsTriggeredActionsAppId as its list id,
                // and placeholder values come from the action's stored JSON. This line and the
                // Increment are outside any try, so an exception from them ends Parallel.ForEach
                // with an AggregateException and reaches LaunchActions' catch.
                TriggeredActionExecutor rr = new TriggeredActionExecutor(app.TriggeredActionEntity.TriggeredActionsAppsQueue.InitSPWebsTriggeredActionsAppId,
                        new HttpTriggeredActionPlaceHloderContextProvider(app.TriggeredActionDataJson),
                        app);

                //Increment running http triggered actions counter
                Common.RunningHttpTriggerThreadsCounter.Increment(AppConfig.TimerJob.InstanceId);

                bool executionResult;
                // Decrement sits in finally, so the counter returns to its earlier value whether
                // execution succeeded, returned false or threw.
                try
                {
                    // Result blocks this worker until the action finishes. ExecuteAsync already
                    // turns run failures into false, so this catch sees exceptions from its setup,
                    // wrapped in an AggregateException.
                    executionResult = rr.ExecuteAsync().Result;
                }
                catch (Exception ex)
                {
                    executionResult = false;
                    if (rr != null)
                    {
                        var dimensions = new Dictionary<string, string>();
                        // The null-conditional calls log an empty value when no execution context
                        // was set, instead of throwing inside the catch.
                        dimensions.Add("SolutionId", rr.GetExecutionContext()?.SolutionId.ToString());
                        dimensions.Add("WebUrl", rr.GetExecutionContext()?.WebUrl);
                        dimensions.Add("TenantId", rr.GetExecutionContext()?.TenantId.ToString());
                        dimensions.Add("ListId", app.TriggeredActionEntity.TriggeredActionsAppsQueue.InitSPWebsTriggeredActionsAppId.ToString());
                        dimensions.Add("ExecuteResult", executionResult.ToString());

                        TelemetryLogger.TrackException(ex, dimensions);
                    }
                }
                finally
                {
                    //Decrement running http triggered actions counter
                    Common.RunningHttpTriggerThreadsCounter.Decrement(AppConfig.TimerJob.InstanceId);
                }

                try
                {
                    using (var unitOfWork = new UnitOfWork())
                    {
                        // Runs after the counter is decremented and records true only if
                        // ExecuteAsync returned true. A failure here is logged and leaves the
                        // other actions untouched.
                        unitOfWork.HttpTriggerActionsRepository.UpdateStatus(app.TriggeredActionEntity, executionResult);
                    }
                }
                catch (Exception ex)
                {
                    TelemetryInfo telemetryInfo = new TelemetryInfo
                    {
                        Properties = new Dictionary<string, string> { { "srv", "authentication" }, { "usr", "job" }, { "instance", instanceId } }
                    };
                    TelemetryLogger.TrackException(ex, telemetryInfo);
                }
            });

            // Runs once, only after Parallel.ForEach returns normally, which means every body has
            // completed.
            CurrentThread.Instance.Temp.ClearQueuedRequests();
        }
    }
}
