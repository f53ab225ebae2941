using System.Threading.Tasks;
using zenririx.SPNotifications.DataAccess.Entities;

namespace zenririx.SPNotifications.WebJob.QueueMessages.QueueMessageHandlers.WebHooks.DefinitionHandlers
{
    /// <summary>
    /// Provides a contract to save a WebHookActionDefinition.
    /// </summary>
    public interface IDefinitionHandler
    {
        /// <summary>
        /// Saves the action of the given definition.
        /// </summary>
        /// <param name="definition">The WebHook configuration definition.</param>
        Task SaveActionAsync(WebHookActionDefinition definition);
    }
}
