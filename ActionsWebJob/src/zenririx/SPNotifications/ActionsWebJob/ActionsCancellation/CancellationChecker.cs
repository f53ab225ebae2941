using System;
using System.Collections.Generic;
using System.Linq;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.ActionsWebJob.ActionsCancellation;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;

namespace zenririx.SPNotifications.ActionsWebJob
{
    /// <summary>
    /// Called by Functions.Run before new actions are taken: cancels the actions this process runs
    /// (those registered in ActionsCancellationManager) whose row no longer belongs to this run — the
    /// action was deleted or soft-deleted meanwhile (a delete or disable of its configuration), or its
    /// claim was taken over by another instance. Checks at most once per
    /// AppConfig.Cancellation.CheckIntervalSeconds; a failure is tracked and never blocks the run.
    /// </summary>
    public static class CancellationChecker
    {
        private static DateTime lastCheckTime = DateTime.MinValue;
        private static readonly object checkLock = new object();

        public static void CheckRunningActions(string instanceId)
        {
            lock (checkLock)
            {
                if ((DateTime.UtcNow - lastCheckTime).TotalSeconds < AppConfig.Cancellation.CheckIntervalSeconds)
                {
                    return;
                }
                lastCheckTime = DateTime.UtcNow;
            }

            try
            {
                var runningActionIds = Enum.GetValues(typeof(ActionType)).Cast<ActionType>().Distinct()
                    .SelectMany(ActionsCancellationManager.GetRunningActionIds)
                    .Distinct()
                    .ToList();
                if (runningActionIds.Count == 0)
                {
                    return;
                }

                using (var unitOfWork = new UnitOfWork())
                {
                    foreach (var actionId in runningActionIds)
                    {
                        var action = unitOfWork.ActionsRepository.GetByID(actionId);
                        bool claimedElsewhere = action != null && !string.IsNullOrEmpty(action.JobInstanceId)
                            && !string.Equals(action.JobInstanceId, instanceId, StringComparison.OrdinalIgnoreCase);

                        if ((action == null || action.IsDeleted || claimedElsewhere) && ActionsCancellationManager.CancelAction(actionId))
                        {
                            TelemetryLogger.TrackEvent("Action cancelled", new Dictionary<string, string>
                            {
                                { "ActionId", actionId.ToString() },
                                { "InstanceId", instanceId },
                                { "Reason", action == null || action.IsDeleted ? "Deleted" : "ClaimedByInstance " + action.JobInstanceId }
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TelemetryLogger.TrackException(ex, new Dictionary<string, string>
                {
                    { "exceptionType", "CheckRunningActionsFailed" },
                    { "InstanceId", instanceId }
                });
            }
        }
    }
}
