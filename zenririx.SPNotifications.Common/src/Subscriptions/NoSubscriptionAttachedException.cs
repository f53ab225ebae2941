using System;
using System.Collections.Generic;
using System.Text;

namespace zenririx.SPNotifications.Common.Subscriptions
{
    /// <summary>
    /// Represents failures encountered during client subscription.
    /// </summary>
    [Serializable]
    public class NoSubscriptionAttachedException : Exception
    {
        /// <summary>
        /// These fields are not written by custom serialization, so they are lost when the
        /// exception is serialized.
        /// </summary>
        private string webUrl;
        private Guid listId;

        /// <summary>
        /// Returns WebUrl of site subscription was intended for
        /// </summary>
        public string WebUrl
        {
            get { return this.webUrl; }
            private set { this.webUrl = value; }
        }

        /// <summary>
        /// Returns Id of list subscription was intended for
        /// </summary>
        public Guid ListId
        {
            get { return this.listId; }
            private set { this.listId = value; }
        }

        /// <summary>
        /// Creates a new instance of NoSubscriptionAttachedException with, but using specified webUrl, listId and notAttached parameter values
        /// </summary>
        /// <param name="webUrl">The Url of the site subscription was, or wasn't attached to</param>
        /// <param name="listId">The Id of the list subscription was, or wasn't attached to</param>
        /// <param name="notAttached">Collection of messages of subscription types for which push failed. Only these exceptions are included in the exception message</param>
        public NoSubscriptionAttachedException(string webUrl, Guid listId, ICollection<string> notAttached)
            : base(AssembleMessage(webUrl, listId, notAttached))
        {
            this.WebUrl = webUrl;
            this.ListId = listId;
        }

        private static string AssembleMessage(string webUrl, Guid listId, ICollection<string> notAttached)
        {
            StringBuilder builder = new StringBuilder("Subscription cannot be validated." + Environment.NewLine + "List id=");
            builder.Append(listId).Append(" was not subscribed on ").Append(webUrl).Append(".");

            // A null or empty list simply leaves out the failure bullet list.
            if (notAttached != null && notAttached.Count > 0)
            {
                string[] notAttachedMessages = new string[notAttached.Count];
                notAttached.CopyTo(notAttachedMessages, 0);

                // Each failure becomes its own "* " bullet line.
                builder.Append(" Push operation for the list failed because:" + Environment.NewLine + "* ").Append(String.Join(Environment.NewLine + "* ", notAttachedMessages)).Append(Environment.NewLine);
            }

            builder.Append("This typically means that there is a problem with push operation." + Environment.NewLine);
            builder.Append(" Make sure that the permissions are set up correctly and that the endpoint is available from SharePoint.");
            builder.Append(" The attempted endpoint is defined in the web.config as 'EscalationServiceEndpointBase + EventReceiversEndpointBase'.");
            builder.Append(" This exception has been caught and suppressed by the caller, because at least one other push may have succeeded. You can examine AggregateException in innerExceptions for the list of all failures.");
            return builder.ToString();
        }
    }
}
