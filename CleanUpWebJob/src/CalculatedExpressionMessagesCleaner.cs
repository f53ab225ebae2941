/*
 * Finds calculated-expression actions that have been in Processed status for at least a day. For
 * each one whose expression still refers to a field of its target list, it queues a
 * SpecificBySource delete message. Run drives the loop and calls the field check for each action.
 * Telemetry records the candidate ids before the loop and the queued ones after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zenririx.Common.ServiceData;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPApps.Common.ServerUtilities.Logger.ComponentLogger;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.Common.Messages;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression;
using zenririx.SPNotifications.WebJob.QueueMessages;
using zenririx.SPNotifications.WebJob.QueueMessages.Providers;
using zenririx.CSOM.DataProviders;
using zenririx.SPNotifications.Entities;
using DataAccess = zenririx.SPNotifications.DataAccess;

internal sealed class CalculatedExpressionMessagesCleaner : CleanupJobBase
{
    public override void Run(UnitOfWork uow)
    {
        // A negative one-day span, so expireDate is 24 hours before now in UTC; a run at 10:00 UTC
        // keeps actions created at or before 10:00 the previous day.
        TimeSpan expreTime = new TimeSpan(days: -1, hours: 0, minutes: 0, seconds: 0);
        DateTime expireDate = DateTime.UtcNow.Add(expreTime);
        List<DataAccess.Entities.Action> actions = uow.ActionsRepository.GetByStatusAndActionTypes(ActionStatus.Processed, new List<ActionType> { ActionType.CalculatedExpression });
        // Actions with no CreatedTime are skipped rather than treated as expired.
        DataAccess.Entities.Action[] processedActionsOnly = actions.Where(a => a.CreatedTime != null).Where(a => a.CreatedTime <= expireDate).ToArray();

        Dictionary<string, string> eventProperties = new Dictionary<string, string>();
        eventProperties.Add("ProcessedActionCount", processedActionsOnly.Length.ToString());
        eventProperties.Add("ProcessedActions", "These actions in 'Processed' for more then one day: "+string.Join(", ", processedActionsOnly.Select(a => a.Id))+".");

        TelemetryLogger.TrackEvent("CalculatedExpressionMessagesCleaner running...", eventProperties);

        // Collects "('type' id)," entries, trailing comma included, for the final telemetry event.
        string actionIds = string.Empty;

        int reruncount = 0;
        foreach (var act in processedActionsOnly)
        {
            try
            {
                var changeLog = uow.CalculatedExpressionActionRepository.GetExpressionByActionId(act.Id);
                // Expressions that are marked for deletion or disabled are left alone.
                if (changeLog != null && !changeLog.NeedToDelete && !changeLog.Disabled)
                    {
                    // This check opens a list connection, so any failure there is caught for this
                    // action only.
                    if(SpecificExpressionMessagesCalculatedExpression(changeLog))
                    {
                        CalculatedExpressionsMessageProvider prov = new CalculatedExpressionsMessageProvider(changeLog);
                        var calculatedExpressionMessage = prov.GetDeleteMessage(DeleteMethodType.SpecificBySource);
                        QueueMessageSender sender = new QueueMessageSender();
                        sender.AddToQueue(calculatedExpressionMessage);
                        actionIds = actionIds + string.Format("('{0}' {1}),",changeLog.Type, changeLog.Id);
                        reruncount = reruncount + 1;
                    }
                }
            }
            catch(Exception exception)
            {
                // A failing action is logged with its id, and the loop goes on to the next one.
                TelemetryLogger.TrackException(exception, new Dictionary<string, string> { { "ActionId.", act.Id.ToString() } });
            }
        }

        TelemetryLogger.TrackEvent("CalculatedExpressionMessagesCleaner rerun",new Dictionary<string, string>(){{"ReRunCount", reruncount.ToString()}, {"ActionIds", actionIds }});
    }

    /// <summary>
    /// Returns true when any field placeholder in the expression matches the internal name of a
    /// field on the target list, and false when none match or the expression yields no fields.
    /// </summary>
    private bool SpecificExpressionMessagesCalculatedExpression(CalculatedExpression calculated)
    {
        var context = new ClientContextProvider(calculated, true).GetContext();
        // Load fields elements
        var fields = new ListDataProvider(calculated.TargetListId, context).LoadListFields();

        // Matching uses internal names through List.Contains, which compares strings
        // case-sensitively.
        var fieldList = fields.Select(f=>f.InternalName).ToList();

        // Placeholder
        FieldPlaceHolderLoader loader = new FieldPlaceHolderLoader();
        loader.PrepareFieldPlaceHolders(calculated.Expression);
        var allElements = loader.GetAllFieldsFromExpression();

        return allElements.Any(item => fieldList.Contains(item));
    }
}
