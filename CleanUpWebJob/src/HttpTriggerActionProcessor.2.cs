/*
 * Cleans up HTTP trigger actions that have been in the failed state for more than a day. Run picks
 * the failed actions whose target-list flag is set and whose triggered action was created over 24
 * hours ago. It then loads each triggered action and checks its target list through a
 * TriggeredActionListChecker. If the list is available, a single-delete message is queued and the
 * action is added to a summary. Otherwise a failure email is sent when LastNotifyDate is empty or
 * more than a day old, and a sent email is recorded with MarkNotified. Start and finish telemetry
 * events bracket the loop, and an error on one item is logged without stopping the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zenririx.SPNotifications.Common.Managers;
using zenririx.SPNotifications.Common.Messages;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions.HttpTrigger;
using zenririx.Common.Queue.QueueMessage;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.DataAccess.Repositories;
using zenririx.SPNotifications.WebJob.QueueMessages;
using zenririx.SPNotifications.WebJob.QueueMessages.Providers;

internal sealed class HttpTriggerActionProcessor : CleanupJobBase
{
    /// <summary>
    /// Loads every failed HttpTriggerAction and keeps those whose triggered action, seen as
    /// NotifyServiceTriggeredActionsBase, has TargetListExists set and a Created time before UtcNow
    /// minus one day. The double cast requires every triggered action to be of that type, and it
    /// runs before Run's per-item try.
    /// </summary>
    private HttpTriggerAction[] GetOutdatedHttpTriggeredActions(UnitOfWork unitOfWork)
    {
        var nowMinus24Hours = DateTime.UtcNow.AddDays(-1.0); // today minus 24H
        var failedHttpTriggeredActions = unitOfWork.HttpTriggerActionsRepository.GetByStatus(ActionStatus.Fail).ToList();
        return failedHttpTriggeredActions.Where(x => ((NotifyServiceTriggeredActionsBase)(TriggeringActionBase)x.TriggeredAction).TargetListExists && x.TriggeredAction.Created < nowMinus24Hours).ToArray();
    }

    public override void Run(UnitOfWork unitOfWork)
    {
        var httpTriggeredActions = GetOutdatedHttpTriggeredActions(unitOfWork);
        var telemetryInfo = new TelemetryInfo();
        // The start event carries the count as a metric and the Ids joined with " , ", so Ids 3
        // and 8 appear as "3 , 8" in the Event text.
        telemetryInfo.Metrics.Add("outdatedHttpTriggersCount", httpTriggeredActions.Length);
        var queueMessage = string.Join(" , ", httpTriggeredActions.Select(x => x.Id));
        telemetryInfo.Properties.Add("Event", "CleanUp - Fail requests, clean up start outdated count: " + queueMessage + "}");
        TrackProcessingEvent(telemetryInfo);

        // Gathers one BuildTriggerSummary entry per cleaned action; the text and the count cover
        // only actions whose list was available.
        var triggeredActionsFailStatusSuccessfullyCleaned = string.Empty;
        var triggeredActionsFailStatusCleanedCount = 0;
        
        foreach (var httpTriggerAction in httpTriggeredActions)
        {
            try
            {
                var triggeredAction = GetTriggeredAction(unitOfWork, httpTriggerAction);
                // A triggered action that cannot be retrieved is skipped and counted nowhere.
                if (triggeredAction == null) continue;
                // The checker is disposed after the availability check and the work that depends
                // on it.
                using (var results = new TriggeredActionListChecker(triggeredAction))
                {
                    if (results.IsAvailable())
                    {
                        var messageProvider = GetMessageProvider(triggeredAction);
                        // Queues a delete for this one triggered action before it is counted as
                        // cleaned.
                        PrepareDeleteMessage(messageProvider);
                        triggeredActionsFailStatusSuccessfullyCleaned += BuildTriggerSummary(triggeredAction);
                        triggeredActionsFailStatusCleanedCount++;
                    }
                    else
                    {
                        var targetList = triggeredAction.LastNotifyDate;
                        // Notifies when no notification was recorded or the last one is older than
                        // local now minus one day: a LastNotifyDate 30 hours old qualifies, one 10
                        // hours old does not.
                        if (!targetList.HasValue || targetList.GetValueOrDefault() < DateTime.Now.AddDays(-1.0))
                        {
                            var mails = new NotificationsMailSender();
                            var isSendNotification = mails.SendFailedHttpTriggerActionExecutionErrorNotification(httpTriggerAction.DataJSON, httpTriggerAction.TriggeredActionId, triggeredAction);
                            // Only a sent email is recorded, so a failed send leaves
                            // LastNotifyDate as it was.
                            if (isSendNotification)
                            {
                                var httpTriggeredActionRepository = new TriggeredActionRetriever();
                                var unitofHttpTriggerActionOfWorkId = unitOfWork;
                                var id = httpTriggerAction.TriggeredActionId;
                                httpTriggeredActionRepository.MarkNotified(unitofHttpTriggerActionOfWorkId, id.ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Logs the exception under the key TargetSharePointListId with this
                // HttpTriggerAction's Id as the value, then goes on to the next action.
                var info = new TelemetryInfo();
                var telemetry = info;
                var properties = new Dictionary<string, string>();
                var dictionary = properties;
                var key = "TargetSharePointListId";
                var id = httpTriggerAction.Id;
                var local = id.ToString();
                dictionary.Add(key, local);
                telemetry.Properties = properties;
                TelemetryLogger.TrackException(e, info);
            }
        }
        // The finish event reports the cleaned count and the joined summaries, which are empty
        // when nothing was cleaned.
        TrackSummaryEvent(new TelemetryInfo
        {
            Properties = 
            {
                ["TriggeredActionsUpdatesCount"] = triggeredActionsFailStatusCleanedCount.ToString(),
                ["Event"] = triggeredActionsFailStatusSuccessfullyCleaned
            }
        });
    }

    /// <summary>
    /// Passes the TriggeredActionId as a string to the retriever; Run treats a null result as
    /// nothing to do.
    /// </summary>
    private TriggeredAction GetTriggeredAction(UnitOfWork unitOfWork, HttpTriggerAction httpTriggerAction)
    {
        return new TriggeredActionRetriever().Retrieve(unitOfWork, httpTriggerAction.TriggeredActionId.ToString());
    }

    /// <summary>
    /// Builds a delete message for a single item and enqueues it through a new sender on each call.
    /// </summary>
    private void PrepareDeleteMessage(IMessageProvider messageProvider)
    {
        var notificationsQueueMessage = messageProvider.GetDeleteMessage(DeleteMethodType.Single);
        var queueMessageSender = new QueueMessageSender();
        queueMessageSender.AddToQueue(notificationsQueueMessage);
    }

    /// <summary>
    /// For a triggered action with Id 12 this yields "&lt;Type&gt;, TriggeredActionId: 12;", and
    /// entries are joined with no further separator.
    /// </summary>
    protected string BuildTriggerSummary(TriggeredAction triggeredAction)
    {
        var triggrAction = triggeredAction;
        return $"{ triggrAction.Type}, TriggeredActionId: {triggrAction.Id};";
    }

    /// <summary>
    /// Start event of the failed-request cleanup.
    /// </summary>
    protected void TrackProcessingEvent(TelemetryInfo telemetryInfo)
    {
        TelemetryLogger.TrackEvent("CleanUpJobFailingNotificationsStartProceed", telemetryInfo);
    }

    /// <summary>
    /// Finish event of the failed-request cleanup.
    /// </summary>
    protected void TrackSummaryEvent(TelemetryInfo telemetryInfo)
    {
        TelemetryLogger.TrackEvent("CleanUpJobFailingNotificationsFinishedProceed", telemetryInfo);
    }

    /// <summary>
    /// Builds a new message provider for each triggered action that is cleaned.
    /// </summary>
    private IMessageProvider GetMessageProvider(TriggeredAction triggeredAction)
    {
        return new TriggeredActionsMessageProvider(triggeredAction);
    }
}
