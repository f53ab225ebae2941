// Stand-in for Microsoft.SharePoint.Client event receiver definitions (list EventReceivers), kept in the store.
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.SharePoint.Client.StandIn;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Only a subset of the library's receiver types is here: the synchronous -ing events and the
    /// list and web events are absent.
    /// </summary>
    public enum EventReceiverType { ItemAdded = 10001, ItemUpdated = 10002, ItemDeleted = 10003, ItemCheckedIn = 10004, ItemCheckedOut = 10005, ItemFileMoved = 10008, ItemAttachmentAdded = 10009, ItemAttachmentDeleted = 10010 }
    /// <summary>
    /// Only Asynchronous exists here; the library enum also has DefaultSynchronization and
    /// Synchronous.
    /// </summary>
    public enum EventReceiverSynchronization { Asynchronous = 2 }

    public class EventReceiverDefinitionCollection : ClientObjectCollection<EventReceiverDefinition>
    {
        readonly List<EventReceiverData> data;
        internal EventReceiverDefinitionCollection(ClientContext ctx, List<EventReceiverData> data) : base(ctx, () => data.Select(d => new EventReceiverDefinition(ctx, data, d))) { this.data = data; }
        public EventReceiverDefinition Add(EventReceiverDefinitionCreationInformation info)
        {
            var d = new EventReceiverData { ReceiverName = info.ReceiverName, ReceiverUrl = info.ReceiverUrl, ReceiverAssembly = info.ReceiverAssembly, ReceiverClass = info.ReceiverClass, EventType = (int)info.EventType, SequenceNumber = info.SequenceNumber, Synchronization = (int)info.Synchronization };
            Ctx.Queue(() => data.Add(d));
            return new EventReceiverDefinition(Ctx, data, d);
        }
    }

    public class EventReceiverDefinitionCreationInformation
    {
        public string ReceiverName { get; set; }
        public string ReceiverUrl { get; set; }
        public string ReceiverAssembly { get; set; }
        public string ReceiverClass { get; set; }
        public EventReceiverType EventType { get; set; }
        public int SequenceNumber { get; set; }
        public EventReceiverSynchronization Synchronization { get; set; }
    }

    public class EventReceiverDefinition : ClientObject
    {
        readonly List<EventReceiverData> owner;
        readonly EventReceiverData d;
        internal EventReceiverDefinition(ClientContext ctx, List<EventReceiverData> owner, EventReceiverData d) : base(ctx) { this.owner = owner; this.d = d; }
        internal override bool IsNull => d == null;
        public Guid ReceiverId => d.ReceiverId;
        public string ReceiverName => d.ReceiverName;
        public void DeleteObject() => Ctx.Queue(() => owner.Remove(d));
    }
}
