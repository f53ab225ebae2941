/*
 * Supplies the backend endpoint (base URL and API key) for a tenant and web URL, in both blocking
 * and task-returning forms. Resolve blocks on ResolveAsync through AsyncHelpers.RunSync.
 * ResolveAsync wraps GetConfiguredEndpoint's result in a completed task, and GetConfiguredEndpoint
 * reads the BAEndpoint and BAApiKey app settings.
 */
using System;
using System.Configuration;
using System.Threading.Tasks;
using zenririx.SPApps.Common.ServerUtilities.Async;

namespace zenririx.Common.ServiceData.BA.Routing
{
    public class BAEndpoint
    {
        private string _baseUrl;
        public string BaseUrl
        {
            get { return _baseUrl; }
            set { _baseUrl = value; }
        }

        private string _apiKey;
        public string ApiKey
        {
            get { return _apiKey; }
            set { _apiKey = value; }
        }
    }

    public static class BAEndpointResolver
    {
        public const int CacheTimeoutInSeconds = 300;
        public const int FailureCacheTimeoutInSeconds = 15;
        public const int LookupTimeoutInSeconds = 10;

        private static Func<Guid, string, BAEndpoint> _localRegistryLookup;
        public static Func<Guid, string, BAEndpoint> LocalRegistryLookup
        {
            get { return _localRegistryLookup; }
            set { _localRegistryLookup = value; }
        }

        public static BAEndpoint Resolve(Guid tenantId, string webUrl)
        {
	        return AsyncHelpers.RunSync(async () => await ResolveAsync(tenantId, webUrl));
        }

        public static Task<BAEndpoint> ResolveAsync(Guid tenantId, string webUrl)
        {
	        // The task is already complete when returned, so awaiting it never waits.
	        return Task.FromResult(GetConfiguredEndpoint());
        }

        /// <summary>
        /// Turns null or unparseable text into Guid.Empty instead of throwing; for example, "abc"
        /// gives Guid.Empty.
        /// </summary>
        public static Guid ParseTenantId(string tenantId)
        {
            Guid parsed;
            if (!Guid.TryParse(tenantId, out parsed))
            {
                return Guid.Empty;
            }
            return parsed;
        }

        public static BAEndpoint GetConfiguredEndpoint()
        {
            // A missing app setting leaves the matching property null, because the AppSettings
            // indexer returns null for absent keys.
            return new BAEndpoint
            {
                BaseUrl = ConfigurationManager.AppSettings["BAEndpoint"],
                ApiKey = ConfigurationManager.AppSettings["BAApiKey"]
            };
        }
    }
}
