/*
 * Builds the recalculation configuration for a metadata-inheritance action from the metadata
 * record linked to that action. It also sets the logger from that record, and returns null when
 * the action has no such record.
 */
using zenririx.SPNotifications.ActionsWebJob.Actions.Calculating;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.ValueProviders;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance;
using Action = zenririx.SPNotifications.DataAccess.Entities.Action;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Metadata
{
    public abstract partial class BaseRecalculateMetadataAction : RecalculateBaseAction
    {
        protected override RecalculateActionConfiguration GetConfiguration(UnitOfWork unitOfWork, Action action)
        {
            var metadaka = unitOfWork.MetadataActionsRepository.GetMetadataByActionId(action.Id);
            if (metadaka == null)
            {
                return null;
            }

            this.Logger = new MetadataActionLog(metadaka, action, GetActionName());

            // Value providers receive only the tenant id and web URL of the metadata record.
            var valueProviderConfiguration = new ValueProviderConfiguration
            {
                TenantId = metadaka.TenantId,
                WebUrl = metadaka.WebUrl,
            };

            return new MetadataInheritanceConfiguration(metadaka)
            {
                Logger = this.Logger,
                ValueProviderConfiguration = valueProviderConfiguration,
                Action = action
            };
        }
    }
}
