/*
 * Queues a disable request for a calculation entity, but only when the entity is not deleted, not
 * pending deletion and not already disabled.
 */
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.Common.Messages;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.WebJob.QueueMessages;
using zenririx.SPNotifications.WebJob.QueueMessages.Providers;

namespace zenririx.SPNotifications.ActionsWebJob.DisableConfiguration
{
    using Entities = DataAccess.Entities;

    public class DisableConfigurationActionRegistrator<T>
        where T : Entities.IInitCalculationInfo
    {
        public DisableConfigurationActionRegistrator()
        {
        }

        public static void RegisterDisableConfigurationAction(T calculationEntity)
        {
            if (!calculationEntity.IsDeleted && !calculationEntity.NeedToDelete && !calculationEntity.Disabled)
            {
                // The factory picks a message provider for the entity, and the message built uses
                // the Disable delete method.
                var deleteMessage = new MessageProvidersFactory<Entities.IInitCalculationInfo>()
                    .GetProvider(calculationEntity)
                    .GetDeleteMessage(DeleteMethodType.Disable);

                QueueMessageSender queueMessageSender = new QueueMessageSender();
                queueMessageSender.AddToQueue(deleteMessage);
            }
        }
    }
}
