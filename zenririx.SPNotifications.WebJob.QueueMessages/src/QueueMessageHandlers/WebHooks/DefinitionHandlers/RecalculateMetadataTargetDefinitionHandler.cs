/*
 * Handles webhook definitions of type RecalculateMetadataInheritanceTargetDefinitionHandling by
 * running MetadataMessageHandler directly, passing the definition's SourceId as the MetadataId.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using zenririx.SPNotifications.Common.Attributes;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.WebJob.QueueMessages.QueueMessageHandlers.Calculations;

namespace zenririx.SPNotifications.WebJob.QueueMessages.QueueMessageHandlers.WebHooks.DefinitionHandlers
{
    /// <summary>
    /// WebHookDataMessageHandler picks this class when this attribute value equals
    /// definition.ActionType.
    /// </summary>
    [ActionType(DataAccess.Entities.ActionType.RecalculateMetadataInheritanceTargetDefinitionHandling)]
    public class RecalculateMetadataTargetDefinitionHandler : IDefinitionHandler
    {
        public async Task SaveActionAsync(WebHookActionDefinition definition)
        {
            // Uses the same handler and id as the source variant; only Type differs, which gives
            // target recalculations their own hash and action type.
            await new MetadataMessageHandler
            {
                Type = DataAccess.Entities.ActionType.RecalculateMetadataInheritanceTargetDefinitionHandling

            }.ExecuteAsync(new Dictionary<string, object>
            {
                {"MetadataId", definition.SourceId}
            });
        }
    }
}
