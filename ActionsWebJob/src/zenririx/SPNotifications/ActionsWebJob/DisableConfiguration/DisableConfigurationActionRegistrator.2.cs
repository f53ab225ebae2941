/*
 * Queues a disabling request for a calculation entity that is still active: not deleted, not
 * pending deletion and not disabled. An entity in any of those states queues nothing.
 */
using zenririx.Common.Queue.QueueMessage;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.Common.Messages;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.WebJob.QueueMessages.Providers;

namespace zenririx.SPNotifications.ActionsWebJob.DisableConfiguration
{
    public class DisableConfigurationActionRegistrator<T> where T : IInitCalculationInfo
    {
        public static void RegisterDisableConfigurationAction(T calculationEntity)
        {
            if (!calculationEntity.IsDeleted && !calculationEntity.NeedToDelete && !calculationEntity.Disabled)
            {
                var messageProvider = new MessageProvidersFactory<IInitCalculationInfo>()
                    .GetProvider(calculationEntity);
                // Uses the provider's delete message with the Disabling method rather than a plain
                // delete.
                var queueMessage = messageProvider.GetDeleteMessage(DeleteMethodType.Disabling);

                var sender = new QueueMessageSender();
                sender.AddToQueue(queueMessage);
            }
        }
    }
}
