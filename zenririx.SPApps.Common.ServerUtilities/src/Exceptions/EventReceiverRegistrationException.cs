/*
 * Reports a failed event receiver registration and keeps the event type, receiver name, receiver
 * URL, list ID and server correlation ID as read-only properties. The message is built once,
 * before the base constructor runs. It uses those values plus an optional remediation hint and the
 * inner exception's message; the hint itself is not stored.
 */
using System;
using System.Text;

namespace zenririx.SPApps.Common.ServerUtilities.Exceptions
{
    /// <summary>
    /// This exception occurs when the application fails to register an event reciever with the server.
    /// </summary>
    public class EventReceiverRegistrationException : Exception
    {
        private readonly string _eventType;
        private readonly string _receiverName;
        private readonly string _receiverUrl;
        private readonly Guid _listId;
        private readonly string _serverCorrelationId;

        /// <summary>
        /// BuildMessageString must be static because it runs inside the base constructor call,
        /// before any instance field is set.
        /// </summary>
        public EventReceiverRegistrationException(string eventType, string receiverName, string receiverUrl, Guid listId, string serverCorrelationId, string remediationHint, Exception innerException) : base(BuildMessageString(eventType, receiverName, receiverUrl, listId, serverCorrelationId, remediationHint, innerException), innerException)
        {
            _eventType = eventType;
            _receiverName = receiverName;
            _receiverUrl = receiverUrl;
            _listId = listId;
            _serverCorrelationId = serverCorrelationId;
        }

        public string EventType => _eventType;

        public string ReceiverName => _receiverName;

        public string ReceiverUrl => _receiverUrl;

        public Guid ListId => _listId;

        public string ServerCorrelationId => _serverCorrelationId;

        private static string BuildMessageString(string eventType, string receiverName, string receiverUrl, Guid listId, string serverCorrelationId, string remediationHint, Exception innerException)
        {
            var stringBuilder = new StringBuilder();

            stringBuilder.Append("Unable to register Event Reciver Name: " + receiverName + " With the server.\n");

            stringBuilder.Append(string.Format("Event Reciver details:\t Type = {0}\t Receiver Url = {1}\t List ID = {2}\n", eventType, listId, receiverUrl));
            // The optional parts follow in a fixed order: inner message, hint, then correlation
            // ID, each added only when non-empty. With all three empty, the message is just the
            // two leading lines.
            if (innerException != null && !string.IsNullOrEmpty(innerException.Message))
            {
                stringBuilder.Append("InnerException Message: " + innerException.Message);
            }
            if (!string.IsNullOrEmpty(remediationHint))
            {
                stringBuilder.Append("Remediation Hint: " + remediationHint);
            }
            if (!string.IsNullOrEmpty(serverCorrelationId))
            {
                // The correlation ID gets two line breaks on each side and starts straight after
                // whatever optional text came before it.
                stringBuilder.Append("\n\nClient App OperationId: " + serverCorrelationId + "\n\n");
            }

            return stringBuilder.ToString();
        }
    }
}
