/*
 * Supplies the aggregation-specific parts that GenericMessageProvider<Aggregation> asks for. These
 * are the handler that processes the message, the payload that identifies the aggregation, and the
 * ActionType used when the configuration is initialised or deleted.
 */
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;
using zenririx.SPNotifications.WebJob.QueueMessages.QueueMessageHandlers;
using zenririx.SPNotifications.WebJob.QueueMessages.QueueMessageHandlers.Calculations;
using System.Collections.Generic;
// ReSharper disable CheckNamespace

namespace zenririx.SPNotifications.WebJob.QueueMessages.Providers
{
    public class AggregationMessageProvider : GenericMessageProvider<Aggregation>
    {
        public AggregationMessageProvider(Aggregation configuration)
            : base(configuration)
        {
        }

        protected override NotificationMessageHandler GetHandler()
        {
            return new AggreagtionMessageHandler();
        }

        protected override Dictionary<string, object> GetData()
        {
            // The key must stay "AggregationId", because AggreagtionMessageHandler.GetCalculation
            // parses exactly that entry to reload the aggregation.
            return new Dictionary<string, object>
            {
                { "AggregationId", Configuration.Id }
            };
        }

        protected override ActionType GetInitType()
        {
            return ActionType.CreateAggregation;
        }

        protected override ActionType GetDeleteType(DeleteMethodType deleteMethod)
        {
            switch (deleteMethod)
            {
                // Each delete method maps to its own aggregation action: a plain rollback, a
                // delete while the lock is held, or a delete without the lock.
                case DeleteMethodType.Rollback:
                    return ActionType.RollbackAggregation;
                case DeleteMethodType.NonFinalizableCheckin:
                    return ActionType.DeleteAggregationWithAcquiredLock;
                case DeleteMethodType.NonFinalizableRollback:
                    return ActionType.DeleteAggregationWithoutLock;
                default:
                    // Any delete method not listed above throws NotSupportedException rather than
                    // falling back to a default action type.
                    throw new System.NotSupportedException();
            }
        }
    }
}
