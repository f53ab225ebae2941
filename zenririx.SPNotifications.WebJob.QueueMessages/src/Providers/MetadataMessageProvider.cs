/*
 * Supplies the metadata-inheritance pieces that GenericMessageProvider assembles into a queue
 * message. GetMessage takes the MetadataMessageHandler and the data dictionary. GetInitMessage or
 * GetDeleteMessage then sets that handler's Type from the action chosen here.
 * MessageProvidersFactory picks this class when the configuration's type name, cut at its first
 * underscore, equals MetadataInheritance.
 */
using System.Collections.Generic;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance;
using zenririx.SPNotifications.WebJob.QueueMessages.QueueMessageHandlers;
using zenririx.SPNotifications.WebJob.QueueMessages.QueueMessageHandlers.Calculations;

namespace zenririx.SPNotifications.WebJob.QueueMessages.Providers
{
    /// <summary>
    /// This class represents a New/Update/Delete handles to the MetadataInheritances
    /// </summary>
    public class MetadataMessageProvider : GenericMessageProvider<MetadataInheritance>
    {
        public MetadataMessageProvider(MetadataInheritance configuration) : base(configuration) { }

        protected override NotificationMessageHandler GetHandler()
        {
            return new MetadataMessageHandler();
        }

        protected override Dictionary<string, object> GetData()
        {
            // The handler gets the inheritance through the "MetadataId" key. Its value is read
            // from Configuration.Id each time a message is built.
            return new Dictionary<string, object>() { { "MetadataId", Configuration.Id } };
        }

        protected override ActionType GetInitType()
        {
            return ActionType.InvokeMetadataDeployment;
        }

        protected override ActionType GetDeleteType(DeleteMethodType deleteMethod)
        {
            switch (deleteMethod)
            {
                case DeleteMethodType.Delete:
                    return ActionType.UserDeleteMetadata;
                case DeleteMethodType.DeleteAndUninstall:
                    return ActionType.UserDeleteMetadataAndUninstall;
                case DeleteMethodType.DeleteAndUninstallForceCenter:
                    return ActionType.DeleteMetaditaAndUninstallByForce;
                default:
                    // Any other delete method throws, so GetDeleteMessage throws too and returns
                    // no message.
                    throw new System.NotSupportedException();
            }
        }
    }
}
