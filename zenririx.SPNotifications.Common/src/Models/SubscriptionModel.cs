using Newtonsoft.Json;
using System;

namespace zenririx.SPNotifications.Common.Models
{
    /// <summary>
    /// Defines change subscription model for change notification webhooks
    /// </summary>
    public class SubscriptionModel
    {
        /// <summary>
        /// Subscription model
        /// </summary>
        public SubscriptionModel()
        {

        }

        /// <summary>
        /// Id of the subscription
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Id { get; set; }

        /// <summary>
        /// String value for the client application to validate whether the notification is indeed coming from the service
        /// </summary>
        [JsonProperty(PropertyName = "clientState", NullValueHandling = NullValueHandling.Ignore)]
        public string ClientState { get; set; }

        /// <summary>
        /// Date and time when the subscription will expire
        /// </summary>
        [JsonProperty(PropertyName = "expirationDateTime")]
        public DateTime ExpirationDateTime { get; set; }

        /// <summary>
        /// URL of the application web Hook which will get the change notifications
        /// </summary>
        [JsonProperty(PropertyName = "notificationUrl")]
        public string NotificationUrl { get; set; }

        /// <summary>
        /// Resource under monitor for the changes
        /// </summary>
        [JsonProperty(PropertyName = "resource", NullValueHandling = NullValueHandling.Ignore)]
        public string Resource { get; set; }
    }
}
