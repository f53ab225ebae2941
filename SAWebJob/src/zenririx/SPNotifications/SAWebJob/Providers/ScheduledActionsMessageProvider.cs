/*
 * Supplies the scheduled-action details to the generic queue-message provider: the
 * ScheduledActionMessageHandler a message carries, the data it sends (the configured action's Id)
 * and the ScheduledActionsActionType for adding, for each delete method and for running. These
 * overrides feed the base provider's message building, and GetRunMessage reuses the base
 * GetMessage.
 */
using System;
using zenririx.SPNotifications.Common;
using System.Collections.Generic;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.ScheduledActions;
using zenririx.SPNotifications.SAWebJob.QueueMessages;
using zenririx.SPNotifications.SAWebJob.QueueMessages.QueueMessageHandlers;

namespace zenririx.SPNotifications.SAWebJob.Providers
{
    public class ScheduledActionsMessageProvider : GenericScheduledActionsMessageProvider<ScheduledAction, ScheduledActionsQueueMessage>
    {
        public ScheduledActionsMessageProvider(ScheduledAction configuration) : base(configuration)
        {
        }

        protected override ScheduledActionMessageHandler GetHandler()
        {
            return new ScheduledActionMessageHandler();
        }

        protected override System.Collections.Generic.Dictionary<string, object> GetData()
        {
            return new Dictionary<string, object>
            {
                { MessageAttribues.ActionId, Configuration.Id },
            };
        }

        protected override ScheduledActionsActionType GetAddType()
        {
            return ScheduledActionsActionType.AddScheduledAction;
        }

        /// <summary>
        /// Each supported delete method maps to its own action type; any other DeleteMethodType
        /// value falls out of the switch to the NotSupportedException.
        /// </summary>
        protected override ScheduledActionsActionType GetDeleteType(DeleteMethodType deleteMethod)
        {
            switch (deleteMethod)
            {
                case DeleteMethodType.Delete:
                    return ScheduledActionsActionType.DeleteScheduledAction;
                case DeleteMethodType.SoftDelete:
                    return ScheduledActionsActionType.SoftDeleteScheduledAction;
                case DeleteMethodType.Disable:
                    return ScheduledActionsActionType.DisableScheduledAction;
            }
            throw new NotSupportedException();
        }

        protected ScheduledActionsActionType GetRunType()
        {
            return ScheduledActionsActionType.RunScheduledAction;
        }

        /// <summary>
        /// GetMessage comes from the base provider; the handler's action type is then overwritten,
        /// so whatever type the base set is replaced by RunScheduledAction.
        /// </summary>
        public ScheduledActionsQueueMessage GetRunMessage()
        {
            var message = GetMessage();
            message.MessageHandler.ActionType = GetRunType();
            return message;
        }
    }
}
