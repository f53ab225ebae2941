/*
 * Supplies the triggered-action parts that GenericMessageProvider<TriggeredAction> asks for. These
 * are TriggeredActionsMessageHandler as the processor, a payload carrying the triggered action's
 * id, and the ActionType for the start and for each delete method.
 */
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;
using zenririx.SPNotifications.WebJob.QueueMessages.QueueMessageHandlers;
using zenririx.SPNotifications.WebJob.QueueMessages.QueueMessageHandlers.Calculations;
using System.Collections.Generic;
// ReSharper disable CheckNamespace

namespace zenririx.SPNotifications.WebJob.QueueMessages.Providers
{
    public class TriggeredActionsMessageProvider : GenericMessageProvider<TriggeredAction>
    {
        public TriggeredActionsMessageProvider(TriggeredAction configuration)
            : base(configuration)
        {
        }

        protected override NotificationMessageHandler GetHandler()
        {
            return new TriggeredActionsMessageHandler();
        }

        protected override Dictionary<string, object> GetData()
        {
            // "TriggeredActionId" must match the key that
            // TriggeredActionsMessageHandler.GetCalculation parses; if either side is renamed, the
            // lookup fails with KeyNotFoundException.
            return new Dictionary<string, object>
            {
                { "TriggeredActionId", Configuration.Id }
            };
        }

        protected override ActionType GetInitType()
        {
            // Initialisation starts a run of the triggered action, whereas
            // AggregationMessageProvider maps initialisation to creating the aggregation.
            return ActionType.StartRunTriggeredAction;
        }

        protected override ActionType GetDeleteType(DeleteMethodType deleteMethod)
        {
            switch (deleteMethod)
            {
                // Rollback, delete with the lock held and delete without the lock each have their
                // own triggered-action ActionType.
                case DeleteMethodType.Rollback:
                    return ActionType.RollbackTriggeredAction;
                case DeleteMethodType.NonFinalizableCheckin:
                    return ActionType.DeleteTriggeredActionWithAcquiredLock;
                case DeleteMethodType.NonFinalizableRollback:
                    return ActionType.DeleteTriggeredActionWithoutLock;
                default:
                    // Delete methods other than the three above throw NotSupportedException.
                    throw new System.NotSupportedException();
            }
        }
    }
}
