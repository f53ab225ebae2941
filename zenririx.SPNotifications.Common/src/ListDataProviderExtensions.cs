using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using zenririx.CSOM.DataProviders;

namespace zenririx.SPNotifications.Common
{
    /// <summary>
    /// What the managers read through 015's ListDataProvider besides its own members.
    /// </summary>
    public static class ListDataProviderExtensions
    {
        /// <summary>
        /// The event receivers registered on the list, loaded.
        /// </summary>
        public static List<EventReceiverDefinition> GetEventReceivers(this ListDataProvider provider, Guid listId)
        {
            var list = provider.GetById(listId);
            var receivers = list.EventReceivers;
            list.Context.Load(receivers);
            list.Context.ExecuteQuery();
            return receivers.ToList();
        }
    }
}
