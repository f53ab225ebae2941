/*
 * Clears HTTP trigger actions that are stuck: those marked postponed, and those still processing
 * on a job instance whose heartbeat the repository reports as offline for the configured period.
 * Matching actions are grouped by triggered action. For each group, every HTTP action of that
 * triggered action is soft-deleted and one notification mail is sent. Counts and results are
 * tracked in telemetry at the end.
 */
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.Common.Managers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Configuration;
using zenririx.SPNotifications.DataAccess.Entities.TimerJobsHeartbeat;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions.HttpTrigger;

internal sealed class HttpTriggerPostponeJob : CleanupJobBase
{
    public override void Run(UnitOfWork unitOfWork)
    {
        TelemetryInfo telemetryInfo = new TelemetryInfo();
        TelemetryLogger.TrackEvent("Http Actions CleanUp Process Started...", telemetryInfo);
        
        // Holds the minutes passed to the offline-heartbeat query; int.Parse throws if the setting
        // is missing or not numeric.
        int POSTPONE_PERIOD_MINUTES = int.Parse(ConfigurationManager.AppSettings["HttpActionHeartbeatPostponePeriod"]);

        var notSuccessfulHttpTriggerActions = unitOfWork.HttpTriggerActionsRepository.GetByStatus(ActionStatus.Postponed);

        var offlineHeartbeatsJobIds = unitOfWork.TimerJobsHeartbeatRepository
            .GetOfflineHeartbeats(JobType.HttpTriggerTimerJob, POSTPONE_PERIOD_MINUTES)
            .Select(heartbeat => heartbeat.InstanceId).ToList();

        // Keeps only processing actions whose JobInstanceId is among the offline instance ids,
        // using a Contains lookup on the list for each action.
        var inProgressHttpTriggerActionsWithNoHeartbeat = unitOfWork.HttpTriggerActionsRepository.GetByStatus(ActionStatus.Processing).Where(action => offlineHeartbeatsJobIds.Contains(action.JobInstanceId)).ToList();

        var potentialPostponedActionsToCheck = notSuccessfulHttpTriggerActions.Concat(inProgressHttpTriggerActionsWithNoHeartbeat).ToList();

        // For example, three actions with TriggeredActionId 7 and one with 9 form two groups,
        // which leads to two soft-delete calls and two mails.
        var groupedHttpTriggerActions = potentialPostponedActionsToCheck.GroupBy(s => s.TriggeredActionId);
        int affectedRaws = 0;
        int successfulSentPostponedNotificationsMailsCount = 0;
        foreach (var httpTriggerActionGroup in groupedHttpTriggerActions)
        {
            int triggeredActionId = httpTriggerActionGroup.Key;
            List<HttpTriggerAction> httpTriggerActions = httpTriggerActionGroup.ToList();
            // The soft delete takes only the triggered action id, so it covers every row for that
            // id in the repository, not just the rows in this group. The returned count is added
            // to the total.
            affectedRaws += unitOfWork.HttpTriggerActionsRepository.SoftDeleteAllByTriggeredActionId(triggeredActionId);
            NotificationsMailSender notificationsMailSender = new NotificationsMailSender();
            var jobIds = httpTriggerActions.Select(jobs => jobs.Id.ToString()).ToList();
            var triggeredAction = unitOfWork.TriggeredActionsRepository.GetById(triggeredActionId);
            // The mail lists the ids of the actions in this group. A false return is simply not
            // counted, but an exception leaves Run before the final telemetry.
            bool mailSent = notificationsMailSender.SendPosponedHttpTriggerActionExecutionNotification(jobIds, triggeredActionId, triggeredAction);
            if (mailSent)
            {
                successfulSentPostponedNotificationsMailsCount++;
            }
        }


        var applicationInsightInfo = new TelemetryInfo();
        applicationInsightInfo.Properties["PotentialPostponedActionsToCheckCount"] = potentialPostponedActionsToCheck.Count.ToString();
        applicationInsightInfo.Properties["NotSuccessfulHttpActionsCount"] = notSuccessfulHttpTriggerActions.Count.ToString();
        applicationInsightInfo.Properties["InProgressHttpActionsWithNoHeartbeatCount"] = inProgressHttpTriggerActionsWithNoHeartbeat.Count.ToString();
        applicationInsightInfo.Properties["HttpActionHeartbeatPostponePeriod"] = POSTPONE_PERIOD_MINUTES.ToString(System.Globalization.CultureInfo.InvariantCulture);
        applicationInsightInfo.Properties["SuccessfulSentPostponedNotificationsMailsCount"] = successfulSentPostponedNotificationsMailsCount.ToString();
        applicationInsightInfo.Properties["AffectedRaws"] = affectedRaws.ToString();
        TelemetryLogger.TrackEvent("Http Actions CleanUp Process Finished Eventually..", applicationInsightInfo);
    }
}
