/*
 * Holds one webhook notification read with Json.NET, each JsonProperty mapping a camelCase field
 * such as "subscriptionId" to its property. ExpirationDateTime is a non-nullable DateTime, so an
 * absent field leaves DateTime.MinValue.
 */
using System;
using Newtonsoft.Json;

namespace zenririx.SPNotifications.Common.Models
{
    public class NotificationModel
    {
        [JsonProperty(PropertyName = "subscriptionId")]
        public string SubscriptionId { get; set; }
        [JsonProperty(PropertyName = "clientState")]
        public string ClientState { get; set; }
        [JsonProperty(PropertyName = "expirationDateTime")]
        public DateTime ExpirationDateTime { get; set; }
        [JsonProperty(PropertyName = "resource")]
        public string Resource { get; set; }
        [JsonProperty(PropertyName = "tenantId")]
        public string TenantId { get; set; }
        [JsonProperty(PropertyName = "siteUrl")]
        public string SiteUrl { get; set; }
        [JsonProperty(PropertyName = "webId")]
        public string WebId { get; set; }
    }
}
