/*
 * Attaches remote event receivers to one list and is one of the subscribers that
 * SubscriptionManager runs. It logs and returns false when SharePoint app credentials are missing
 * or the client context is not trusted. It returns true without changes when receivers are already
 * recorded for the list. Otherwise it registers item receivers and stores the client state in the
 * change log.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.Common.Managers;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.DataAccess.Entities;
using System;
using System.Collections.Generic;
using System.Configuration;

namespace zenririx.SPNotifications.Common.Subscriptions
{
    public class EventReceiversSubscriber : BaseSubscriber
    {
        public EventReceiversSubscriber(IRetrievableConfiguration configuration, Guid listId)
            : base(configuration, listId) { }

        public override bool Subscribe(ChangeLog changeLog, string clientState)
        {
            if (!SharePointAppTokenProvider.IsConfigured)
            {
                TelemetryLogger.TrackException($"EventReceivers not configured: {AppConfig.SharePointApp.ConfigurationWarning}",
                    new Dictionary<string, string>() {
                        { "Handler", "EventReceiversSubscriber.Subscribe" },
                        { "Reason", "SharePointApp not configured" },
                        { "WebUrl", Configuration.WebUrl },
                        { "ListId", listId.ToString() },
                        { "TenantId", Configuration.TenantId.ToString() }
                    });
                return false;
            }

            var contextProvider = new ClientContextProvider(Configuration, false);
            if (!contextProvider.IsTrusted())
            {
                TelemetryLogger.TrackException("EventReceiver is not trusted",
                    new Dictionary<string, string>() {
                        { "Handler", "EventReceiversSubscriber.Subscribe" },
                        { "WebUrl", Configuration.WebUrl },
                        { "ListId", listId.ToString() },
                        { "TenantId", Configuration.TenantId.ToString() }
                    });
                return false;
            }

            var eventReceiversManager = new EventReceiversManager(contextProvider.GetContext());

            // Registration is skipped only when both checks hold. A change log identifier alone,
            // with no receiver client state reported for the list, leads to the receivers being
            // added again.
            if (!String.IsNullOrEmpty(changeLog.EventRecieversIdentifier) &&
                !String.IsNullOrEmpty(eventReceiversManager.GetReceiverClientState(this.listId)))
            {
                return true;
            }

            EventReceiverType[] receiversTypes = new EventReceiverType[]
            {
                    EventReceiverType.ItemAdded,
                    EventReceiverType.ItemUpdated,
                    EventReceiverType.ItemDeleted,
                    EventReceiverType.ItemAttachmentAdded,
                    EventReceiverType.ItemAttachmentDeleted,
                    EventReceiverType.ItemFileMoved,
                    EventReceiverType.ItemCheckedIn,
                    EventReceiverType.ItemCheckedOut
            };

            // The endpoint base is read from the EventReceiversEndpointBase app setting and passed
            // on unchanged, so it is null when the setting is absent.
            string baseUrl = ConfigurationManager.AppSettings["EventReceiversEndpointBase"];
            eventReceiversManager.AddReceivers(this.listId, baseUrl, clientState, receiversTypes);
            // The identifier is written only after AddReceivers returns. If that call throws, the
            // change log stays unchanged and the exception propagates to the caller.
            changeLog.EventRecieversIdentifier = clientState;
            return true;
        }
    }
}
