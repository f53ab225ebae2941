/*
 * Processes a webhook notification by loading every stored WebHookActionDefinition for the
 * message's ClientStateKey. Each definition is passed to every definition handler whose ActionType
 * attribute matches it. Handler classes are found by reflection, once per message: every
 * non-interface type in this assembly that is assignable to IDefinitionHandler. Definitions run
 * one after another, each awaited before the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.Common.Attributes;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.WebJob.QueueMessages.QueueMessageHandlers.WebHooks.DefinitionHandlers;
using zenririx.Common.Queue.Exceptions;

namespace zenririx.SPNotifications.WebJob.QueueMessages.QueueMessageHandlers.WebHooks
{
    public class WebHookDataMessageHandler : NotificationMessageHandler
    {
        public override async Task ExecuteAsync(Dictionary<string, object> data)
        {
            // This unit of work is used only to read definitions; each definition handler opens
            // its own UnitOfWork through GenericMessageHandler.
            using (var unitOfWork = new UnitOfWork())
            {
                var assembly = GetType().Assembly;

                var definitionType = typeof(IDefinitionHandler);
                var types = assembly.GetTypes().Where(x => definitionType.IsAssignableFrom(x) && !x.IsInterface).ToList();

                // A missing ClientStateKey entry throws KeyNotFoundException before any definition
                // is read.
                var clientStateKey = data["ClientStateKey"].ToString();
                var webhookdefinitions = unitOfWork.WebHookActionDefinitionRepository.GetByClientStateKey(clientStateKey);
                foreach (var definition in webhookdefinitions)
                {
                    foreach (var type in types)
                    {
                        // Every IDefinitionHandler class is expected to carry an
                        // ActionTypeAttribute, and only the first one found is compared.
                        var actionTypeAttribute = type.GetCustomAttributes(typeof(ActionTypeAttribute)).Cast<ActionTypeAttribute>().ToArray()[0];
                        // If several classes share the same attribute value, all of them run for
                        // one definition.
                        if (actionTypeAttribute != null && actionTypeAttribute.ActionType == definition.ActionType)
                        {
                            try
                            {
                                // Activator needs a public parameterless constructor; a new
                                // handler instance is created for each matching definition.
                                var handler = Activator.CreateInstance(type) as IDefinitionHandler;
                                if (handler != null)
                                {
                                    await handler.SaveActionAsync(definition);
                                }
                            }
                            catch (WrongWebHookDataException exception)
                            {
                                // The exception is logged with the definition id and swallowed, so
                                // the remaining definitions still run; any other exception ends
                                // the whole message.
                                TelemetryLogger.TrackException(
                                    exception,
                                    new Dictionary<string, string>
                                    {
                                        {"WrongWebhookData", $"ID: {definition.Id}"}
                                    });
                            }
                        }
                    }
                }
            }
        }
    }
}
