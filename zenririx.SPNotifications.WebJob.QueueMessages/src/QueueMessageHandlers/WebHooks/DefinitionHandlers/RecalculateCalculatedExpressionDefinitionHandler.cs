/*
 * Handles webhook definitions of type RecalculateCalculatedExpressionDefinitionHandling by running
 * CalculatedExpressionMessageHandler directly, passing the definition's SourceId as the
 * ExpressionId.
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
    [ActionType(DataAccess.Entities.ActionType.RecalculateCalculatedExpressionDefinitionHandling)]
    public class RecalculateCalculatedExpressionDefinitionHandler : IDefinitionHandler
    {
        public async Task SaveActionAsync(WebHookActionDefinition definition)
        {
            // Type is set before ExecuteAsync, because the handler uses it in the action hash and
            // on the new action.
            await new CalculatedExpressionMessageHandler
            {
                Type = DataAccess.Entities.ActionType.RecalculateCalculatedExpressionDefinitionHandling

            }.ExecuteAsync(new Dictionary<string, object>
            {
                {"ExpressionId", definition.SourceId}
            });
        }
    }
}
