using Newtonsoft.Json;
using System;

namespace zenririx.SPNotifications.Common.Models
{
    /// <summary>
    /// This is the model for the notifications of the webhooks
    /// </summary>
    public class NotificationModel
    {
        /// <summary>
        /// Gets or sets subscriptionId
        /// </summary>
        [JsonProperty(PropertyName = "subscriptionId")]
        public string SubscriptionId { get; set; }

        /// <summary>
        /// Gets or sets clientState
        /// </summary>
        [JsonProperty(PropertyName = "clientState")]
        public string ClientState { get; set; }

        /// <summary>
        /// Gets or sets expirationDateTime
        /// </summary>
        [JsonProperty(PropertyName = "expirationDateTime")]
        public DateTime ExpirationDateTime { get; set; }

        /// <summary>
        /// Gets or sets resource
        /// </summary>
        [JsonProperty(PropertyName = "resource")]
        public string Resource { get; set; }

        /// <summary>
        /// Gets or sets tenantId
        /// </summary>
        [JsonProperty(PropertyName = "tenantId")]
        public string TenantId { get; set; }

        /// <summary>
        /// Gets or sets siteUrl
        /// </summary>
        [JsonProperty(PropertyName = "siteUrl")]
        public string SiteUrl { get; set; }

        /// <summary>
        /// Gets or sets webId
        /// </summary>
        [JsonProperty(PropertyName = "webId")]
        public string WebId { get; set; }
    }
}
