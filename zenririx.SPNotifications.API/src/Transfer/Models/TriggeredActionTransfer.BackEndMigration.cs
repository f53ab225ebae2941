using System;
using System.Xml.Serialization;

namespace zenririx.SPNotifications.API.Transfer.Models
{
    /// <summary>
    /// The migration values TriggeredActionsTransferProvider exports and imports when the container
    /// is a migration: the action's ReferenceId and its HTTP trigger API key (from DataJSON).
    /// TransferProviderBase's equality check strips both from the compared JSON.
    /// </summary>
    public partial class TriggeredActionTransfer
    {
        [XmlAttribute]
        public Guid MigrationReferenceId { get; set; }

        [XmlAttribute]
        public string MigrationHttpTriggerApiKey { get; set; }
    }
}
