/*
 * Loads a TriggeredAction from the TriggeredActionId in the message data and queues one action for
 * it. The action is linked through a TriggeredActionAction row and waits on a lock for the target
 * list. How duplicates are detected depends on Type: runs from a webhook definition are keyed by
 * target list and web URL, and everything else by the triggered action's id and Type.
 */
using System;
using System.Collections.Generic;
using zenririx.Common.Queue.Exceptions;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using ActionType = zenririx.SPNotifications.DataAccess.Entities.ActionType;

// ReSharper disable CheckNamespace

namespace zenririx.SPNotifications.WebJob.QueueMessages.QueueMessageHandlers.Calculations
{
    public class TriggeredActionsMessageHandler : GenericMessageHandler<TriggeredAction>
    {
        public override TriggeredAction GetCalculation(Dictionary<string, object> data, UnitOfWork unitOfWork)
        {
            // A missing or non-numeric TriggeredActionId throws here, and a missing row is
            // returned as null for the base class to report.
            var triggeredActionId = int.Parse(data["TriggeredActionId"].ToString());
            return unitOfWork.TriggeredActionsRepository.GetByID(triggeredActionId);
        }

        public override void DoInternalWork(TriggeredAction triggeredAction, UnitOfWork unitOfWork)
        {
            var lockId = ActionIdentityProvider.GenerateLockId(triggeredAction.TenantId, triggeredAction.TargetListUrl);
            var waitForActions = new List<string>
            {
                lockId
            };
            string actionHash;

            // Webhook-triggered runs hash on the target list id and web URL rather than on this
            // triggered action's id, so the duplicate check is keyed by list, not by
            // configuration.
            if (Type == ActionType.RunTriggeredActionsDefinitionHandling)
            {
                actionHash = ActionIdentityProvider.GenerateHashForRunTA(triggeredAction.TargetListId, triggeredAction.WebUrl);
            }
            else
            {
                actionHash = ActionIdentityProvider.GenerateHashForConfiguration(triggeredAction.Id, Type);
            }

            // No new action is added while the repository reports not-started actions for the
            // chosen hash.
            if (!unitOfWork.ActionsRepository.HasNotStartedActions(actionHash))
            {
                var action = unitOfWork.ActionsRepository.Add(
                    triggeredAction.TenantId,
                    Type,
                    waitForActions.ToArray(),
                    actionHash);

                unitOfWork.TriggeredActionActionsRepository.Insert(new TriggeredActionAction
                {
                    Action = action,
                    TriggeredAction = triggeredAction
                });
            }
        }

        public override TelemetryInfo GetTelemetryInfo(TriggeredAction triggeredAction, DateTime universalTime)
        {
            var telemetryInfo = base.GetTelemetryInfo(triggeredAction, universalTime);
            // Tags the limit-exceeded event with the triggered action's id.
            telemetryInfo.Properties.Add("TriggeredActionId", triggeredAction.Id.ToString());
            return telemetryInfo;
        }
    }
}
