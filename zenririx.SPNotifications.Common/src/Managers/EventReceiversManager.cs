/*
 * Manages a list's event receivers whose names carry a client state after the "SPBots#" prefix.
 * Each call chooses between REST, through EventReceiverRestClient, when the app token provider
 * reports it is configured, and CSOM through ListDataProvider otherwise. AddReceivers first
 * deletes receivers with the same encoded name and then adds one per event type, so repeating a
 * registration replaces it instead of duplicating it. GetReceiverClientState reads the state back
 * out of a matching name. A failure while adding is sent to telemetry with the request details and
 * rethrown as EventReceiverRegistrationException.
 */
namespace zenririx.SPNotifications.Common.Managers
{
    using Microsoft.SharePoint.Client;
    using zenririx.CSOM.DataProviders;
    using zenririx.Common.SPAccessProvider.Diagnostics;
    using zenririx.SPApps.Common.ServerUtilities.Exceptions;
    using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
    using zenririx.SPNotifications.Common.Providers;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class EventReceiversManager
    {
        private readonly ClientContext Context;
        private ListDataProvider listProvider;
        private EventReceiverRestClient restClient;
        public EventReceiversManager(ClientContext context)
        {
            Context = context;
            this.ListProvider = new ListDataProvider(context);
        }

        protected ListDataProvider ListProvider
        {
            get { return this.listProvider; }
            set { this.listProvider = value; }
        }

        /// <summary>
        /// This is checked on every public call, so a change in token configuration switches
        /// between the REST and CSOM paths from one call to the next.
        /// </summary>
        private bool UseRestApi()
        {
            return SharePointAppTokenProvider.IsConfigured;
        }

        private EventReceiverRestClient GetRestClient()
        {
            if (this.restClient == null)
            {
                // Created lazily and reused for the life of the manager. It targets the context's
                // URL, so REST and CSOM calls address the same web.
                this.restClient = new EventReceiverRestClient((this.Context).Url);
            }

            return this.restClient;
        }

        /// <summary>
        /// For example, client state "abc" gives the receiver name "SPBots#abc". Delete matching
        /// compares names built the same way.
        /// </summary>
        private string EncodeClientState(string clientState)
        {
            return "SPBots#" + clientState;
        }

        public string GetReceiverClientState(Guid listId)
        {
            if (this.UseRestApi())
            {
                // Returns the state of the first receiver, in server order, whose name has the
                // "SPBots#" prefix. If none matches, the result is null.
                foreach (var receiver in this.GetRestClient().GetReceivers(listId))
                {
                    string state = TryDecodeClientState(receiver.ReceiverName);
                    if (state != null)
                    {
                        return state;
                    }
                }

                return null;
            }

            foreach (EventReceiverDefinition receiver in this.ListProvider.GetEventReceivers(listId))
            {
                if (IsOwnReceiver(receiver))
                {
                    // "SPBots#abc" splits into "SPBots" and "abc", giving "abc". A state
                    // containing '#' keeps only the text before its first '#', so "SPBots#a#b"
                    // gives "a".
                    string[] parts = receiver.ReceiverName.Split(new[] { '#' });
                    if (parts.Length >= 2)
                    {
                        return parts[1];
                    }
                }
            }

            return null;
        }

        private bool IsOwnReceiver(EventReceiverDefinition receiver)
        {
            // A receiver without a ServerObjectIsNull value counts as not one of these receivers.
            // So does a receiver whose server object is null.
            if (receiver.ServerObjectIsNull.HasValue)
            {
                if (receiver.ReceiverName.StartsWith("SPBots#"))
                {
                    return !receiver.ServerObjectIsNull.Value;
                }

                return false;
            }

            return false;
        }

        private static string TryDecodeClientState(string receiverName)
        {
            if (string.IsNullOrEmpty(receiverName) || !receiverName.StartsWith("SPBots#"))
            {
                return null;
            }

            string[] parts = receiverName.Split(new[] { '#' });
            return parts.Length >= 2 ? parts[1] : null;
        }

        public void AddReceivers(Guid listId, string serviceEndPoint, string clientState, EventReceiverType[] types)
        {
            // Deleting first under the same encoded name means a repeated call with the same
            // client state leaves only the receivers added below.
            this.DeleteReceivers(listId, clientState);
            foreach (EventReceiverType etype in types)
            {
                // Each type is registered separately. If one fails, the exception stops the loop:
                // types added before it stay registered, and later types are not added.
                this.AddReceiver(etype, listId, serviceEndPoint, clientState);
            }
        }

        private void AddReceiver(EventReceiverType etype, Guid listId, string serviceEndPoint, string clientState)
        {
            string receiverName = this.EncodeClientState(clientState);
            try
            {
                // Registration goes over REST when UseRestApi says so, and over CSOM otherwise.
                // Sequence number 1000 is also logged below.
                if (this.UseRestApi())
                {
                    this.GetRestClient().AddReceiver(listId, etype, receiverName, serviceEndPoint, 1000);
                }
                else
                {
                    this.ListProvider.GetById(listId).EventReceivers.Add(new EventReceiverDefinitionCreationInformation
                    {
                        EventType = etype,
                        ReceiverName = receiverName,
                        ReceiverUrl = serviceEndPoint,
                        SequenceNumber = 1000,
                        Synchronization = EventReceiverSynchronization.Asynchronous
                    });
                    // Each type is committed on its own with a plain ExecuteQuery and no retry,
                    // which matches the "retry" value logged below.
                    this.Context.ExecuteQuery();
                }
            }
            catch (Exception exception)
            {
                // The telemetry properties record the full request, so a failed registration can
                // be matched to its list, site and endpoint.
                var props = SharePointErrorDiagnostics.Build(exception, new Dictionary<string, string>
                {
                    { "retry", "none" },
                    { "EventType", etype.ToString() },
                    { "ReceiverName", receiverName },
                    { "ReceiverUrl", serviceEndPoint },
                    { "listId", listId.ToString() },
                    { "siteUrl", this.Context.Url },
                    { "SequenceNumber", 1000.ToString() }
                });
                EventReceiverRestException restEx = exception as EventReceiverRestException;
                if (restEx != null)
                {
                    // Only REST failures add an HTTP status and an SPRequestGuid; CSOM failures
                    // carry the diagnostics properties alone.
                    props["httpStatus"] = restEx.StatusCode.ToString();
                    if (!string.IsNullOrEmpty(restEx.CorrelationId))
                    {
                        props["SPRequestGuid"] = restEx.CorrelationId;
                    }
                }

                TelemetryLogger.TrackException(exception, props);

                // The REST exception's correlation id is preferred. Otherwise the lookup falls
                // back to the diagnostics properties.
                string correlationId = restEx != null ? restEx.CorrelationId : null;
                if (string.IsNullOrEmpty(correlationId))
                {
                    props.TryGetValue("spRequestGuid", out correlationId);
                }

                // The hint is set only for a REST 401. All other statuses and every CSOM failure
                // pass null.
                string troubleshootingHint = restEx != null && restEx.StatusCode == 401
                    ? "App token Microsoft.Authentication:ClientSecret is invalid or missing."
                    : null;

                throw new EventReceiverRegistrationException(
                    etype.ToString(),
                    receiverName,
                    serviceEndPoint,
                    listId,
                    correlationId,
                    troubleshootingHint,
                    exception);
            }
        }

        public void DeleteReceivers(Guid listId, string clientState)
        {
            string receiverName = this.EncodeClientState(clientState);

            if (this.UseRestApi())
            {
                foreach (var receiver in this.GetRestClient().GetReceivers(listId))
                {
                    // Only receivers whose name equals the encoded name exactly, and that have an
                    // id, are removed. Each one is removed with its own DELETE request.
                    if (receiver.ReceiverName == receiverName && !string.IsNullOrEmpty(receiver.ReceiverId))
                    {
                        this.GetRestClient().DeleteReceiver(listId, receiver.ReceiverId);
                    }
                }

                return;
            }

            // On the CSOM path the receivers are filtered by name locally, and their deletions are
            // queued so they can be sent together.
            List<EventReceiverDefinition> listReceivers = this.ListProvider
                .GetEventReceivers(listId)
                .Where(r => r.ReceiverName == receiverName)
                .ToList();
            // With no matching receivers the method returns without a round trip to the server.
            if (!CollectionHelper.HasContent(listReceivers))
            {
                return;
            }

            foreach (EventReceiverDefinition receiver in listReceivers)
            {
                receiver.DeleteObject();
            }

            ClientRuntimeContext clientRuntimeContext = this.Context;
            // All queued deletions are committed in one batch through ExecuteQueryRetry, unlike
            // the add path, which uses a plain ExecuteQuery.
            clientRuntimeContext.ExecuteQueryRetry(10, 500);
        }

    }
}
