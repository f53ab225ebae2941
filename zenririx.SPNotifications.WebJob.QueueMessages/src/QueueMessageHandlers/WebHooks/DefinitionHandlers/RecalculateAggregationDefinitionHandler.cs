/*
 * Handles webhook definitions of type RecalculateAggregationDefinitionHandling by running
 * AggreagtionMessageHandler directly, passing the definition's SourceId as the AggregationId.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using zenririx.SPNotifications.Common.Attributes;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.WebJob.QueueMessages.QueueMessageHandlers.Calculations;

namespace zenririx.SPNotifications.WebJob.QueueMessages.QueueMessageHandlers.WebHooks.DefinitionHandlers
{
    /// <summary>
    /// WebHookDataMessageHandler selects this class when this attribute value equals
    /// definition.ActionType.
    /// </summary>
    [ActionType(DataAccess.Entities.ActionType.RecalculateAggregationDefinitionHandling)]
    public class RecalculateAggregationDefinitionHandler : IDefinitionHandler
    {
        public async Task SaveActionAsync(WebHookActionDefinition definition)
        {
            // Type must be set before ExecuteAsync, because it goes into both the action hash and
            // the new action.
            await new AggreagtionMessageHandler
            {
                Type = DataAccess.Entities.ActionType.RecalculateAggregationDefinitionHandling

            }.ExecuteAsync(new Dictionary<string, object>
            {
                {"AggregationId", definition.SourceId }
            });
        }
    }
}
