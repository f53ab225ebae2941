/*
 * Contract shared by configuration managers: producing init and delete queue messages, deleting by
 * method type, reactivating, disabling, and removing the stored entity.
 */
using zenririx.SPNotifications.Common;
using zenririx.Common.Queue.QueueMessage;

namespace zenririx.SPNotifications.API.Configuration
{
    interface IBaseConfigurationManager
    {
        QueueMessage GetInitMessage();

        void Delete(DeleteMethodType deleteMethod);

        void Reactivate();

        void Disable(bool bSendNotification);

        void DeleteEntity();

        QueueMessage GetDeleteMessage(DeleteMethodType deleteMethod);
    }
}
