/*
 * Handles webhook definitions of type RunTriggeredActionsDefinitionHandling by running
 * TriggeredActionsMessageHandler directly, passing the definition's SourceId as the
 * TriggeredActionId.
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
    [ActionType(DataAccess.Entities.ActionType.RunTriggeredActionsDefinitionHandling)]
    public class RunTriggeredActionDefinitionHandler : IDefinitionHandler
    {
        public async Task SaveActionAsync(WebHookActionDefinition definition)
        {
            // This Type makes TriggeredActionsMessageHandler hash by target list and web URL
            // instead of by the triggered action's id.
            await new TriggeredActionsMessageHandler
            {
                Type = DataAccess.Entities.ActionType.RunTriggeredActionsDefinitionHandling

            }.ExecuteAsync(new Dictionary<string, object>
            {
                {"TriggeredActionId", definition.SourceId }
            });
        }
    }
}
