/*
 * Exception type for webhook subscription failures, carrying a message and optionally the
 * exception that caused it; the protected constructor restores an instance from serialized data.
 */
using System;

namespace zenririx.SPNotifications.Common.Subscriptions
{
    [Serializable]
    public class WebHookSubscriptionException : Exception
    {
        public WebHookSubscriptionException(string message) : base(message)
        {
        }

        public WebHookSubscriptionException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected WebHookSubscriptionException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
