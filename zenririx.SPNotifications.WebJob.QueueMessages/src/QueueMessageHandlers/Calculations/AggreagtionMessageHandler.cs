/*
 * Loads an Aggregation from the id in the message data and adds one action for it, plus a link row
 * to the aggregation, unless an equal action is already waiting.
 * GenericMessageHandler.ExecuteAsync drives these overrides in order: GetCalculation, then
 * DoInternalWork, then Save. GetTelemetryInfo runs only when the per-configuration action limit is
 * exceeded.
 */
using System;
using System.Collections.Generic;
using zenririx.Common.Queue.Exceptions;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;

// ReSharper disable CheckNamespace

namespace zenririx.SPNotifications.WebJob.QueueMessages.QueueMessageHandlers.Calculations
{
    public class AggreagtionMessageHandler : GenericMessageHandler<Aggregation>
    {
        public override Aggregation GetCalculation(Dictionary<string, object> data, UnitOfWork unitOfWork)
        {
            // A missing AggregationId entry throws KeyNotFoundException and a non-numeric one
            // throws FormatException. If no row is found, the null is returned for the base class
            // to report.
            var aggregationId = int.Parse(data["AggregationId"].ToString());
            return unitOfWork.AggregationRepository.GetByID(aggregationId);
        }

        public override void DoInternalWork(Aggregation aggregation, UnitOfWork unitOfWork)
        {
            var lockId = ActionIdentityProvider.GenerateLockId(aggregation.TenantId, aggregation.SourceListUrl);

            var actionHash = ActionIdentityProvider.GenerateHashForConfiguration(aggregation.Id, Type);

            // The hash combines the aggregation id with the handler's Type, so a repeat message
            // arriving while such an action is still not started adds nothing.
            if (!unitOfWork.ActionsRepository.HasNotStartedActions(actionHash))
            {
                var action = unitOfWork.ActionsRepository.Add(
                    aggregation.TenantId,
                    Type,
                    new[] { lockId },
                    actionHash);

                unitOfWork.AggregationActionsRepository.Insert(new AggregationAction
                {
                    Action = action,
                    Aggregation = aggregation
                });
            }
        }

        public override TelemetryInfo GetTelemetryInfo(Aggregation aggregation, DateTime universalTime)
        {
            var telemetryInfo = base.GetTelemetryInfo(aggregation, universalTime);
            telemetryInfo.Properties.Add("AggregationId", aggregation.Id.ToString());
            return telemetryInfo;
        }
    }
}
