/*
 * Holds the tenant, site URL and API type that pick out a third-party API key.
 */
using System;

namespace zenririx.SPNotifications.DataAccess.Models
{
    public class ThirdPartyAPIKeySelector
    {
        public Guid TenantId { get; set; }
        public string SiteUrl { get; set; }
        public string ApiType { get; set; }
    }
}
