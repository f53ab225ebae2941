/*
 * Loads a MetadataInheritance from the MetadataId in the message data and queues one action for
 * it, linked through a MetadataInheritanceAction row. Unlike the other calculations, the action
 * waits on two lock ids, one for the source list and one for the target list.
 * GenericMessageHandler runs GetCalculation, then DoInternalWork, and then saves.
 */
using System;
using System.Collections.Generic;
using zenririx.Common.Queue.Exceptions;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;

// ReSharper disable CheckNamespace

namespace zenririx.SPNotifications.WebJob.QueueMessages.QueueMessageHandlers.Calculations
{
    public class MetadataMessageHandler : GenericMessageHandler<MetadataInheritance>
    {
        public override MetadataInheritance GetCalculation(Dictionary<string, object> data, UnitOfWork unitOfWork)
        {
            // Both metadata definition handlers pass "MetadataId"; a missing or non-numeric value
            // throws before the lookup.
            var metadataId = int.Parse(data["MetadataId"].ToString());
            return unitOfWork.MetadataInheritanceRepository.GetByID(metadataId);
        }

        public override void DoInternalWork(MetadataInheritance metadata, UnitOfWork unitOfWork)
        {

            // Each lock id is built from the tenant plus one list URL, and both ids go into the
            // action's wait list.
            var sourceLockId = ActionIdentityProvider.GenerateLockId(metadata.TenantId, metadata.SourceListUrl);
            var actionHash = ActionIdentityProvider.GenerateHashForConfiguration(metadata.Id, Type);
            var targetLockId = ActionIdentityProvider.GenerateLockId(metadata.TenantId, metadata.TargetListUrl);

            // The hash includes Type, so source-triggered and target-triggered recalculations of
            // the same configuration are deduplicated separately.
            if (!unitOfWork.ActionsRepository.HasNotStartedActions(actionHash))
            {
                var action = unitOfWork.ActionsRepository.Add(
                    metadata.TenantId,
                    Type,
                    new[] { sourceLockId, targetLockId },
                    actionHash);

                unitOfWork.MetadataActionsRepository.Insert(new MetadataInheritanceAction
                {
                    Action = action,
                    MetadataInheritance = metadata
                });
            }
        }

        public override TelemetryInfo GetTelemetryInfo(MetadataInheritance metadataInheritance, DateTime universalTime)
        {
            var telemetryInfo = base.GetTelemetryInfo(metadataInheritance, universalTime);
            // Tags the limit-exceeded event with the configuration id.
            telemetryInfo.Properties.Add("MetadataInheritanceId", metadataInheritance.Id.ToString());
            return telemetryInfo;
        }
    }
}
