/*
 * Supplies the base URL and API key used for BA service calls. ResolveAsync builds a BAEndpoint
 * from the zenririxBA.BaseUrl and zenririxBA.ApiKey app settings, Resolve wraps it for synchronous
 * callers, and ParseTenantId turns a tenant string into a Guid.
 */
using System;
using System.Configuration;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using zenririx.SPApps.Common.ServerUtilities.Async;

namespace zenririx.Common.ServiceData.BA.Routing
{
    /// <summary>
    /// Callers append API paths such as /api/BA/Functions/evaluate to BaseUrl and send ApiKey with
    /// the request.
    /// </summary>
    public class BAEndpoint
    {
        #region Public properties

        public string BaseUrl { get; set; }

        public string ApiKey { get; set; }

        #endregion
    }

    public static class BAEndpointResolver
    {
        #region Constants

        public const int CacheTimeoutInSeconds = 300;
        public const int FailureCacheTimeoutInSeconds = 15;
        public const int LookupTimeoutInSeconds = 10;

        #endregion
        #region Public properties

        public static Func<Guid, string, BAEndpoint> LocalRegistryLookup { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Synchronously resolves the BA endpoint by wrapping the asynchronous method in AsyncHelpers.RunSync
        /// </summary>
        /// <param name="tenantId">Tenant ID</param>
        /// <param name="webUrl">Web URL</param>
        /// <returns>BA endpoint</returns>
        public static BAEndpoint Resolve(Guid tenantId, string webUrl)
        {
            // Blocks the calling thread until ResolveAsync completes, for callers that cannot
            // await.
            return AsyncHelpers.RunSync(
                () => ResolveAsync(tenantId, webUrl));
        }

        public static Task<BAEndpoint> ResolveAsync(Guid tenantId, string webUrl)
        {
            // Returns an already completed task holding a new BAEndpoint, built from the same
            // settings whatever tenant or URL is passed.
            return Task.FromResult(GetConfiguredEndpoint());
        }

        public static Guid ParseTenantId(string tenantId)
        {
            // Malformed or null input gives Guid.Empty instead of throwing; for example, "abc"
            // yields Guid.Empty.
            return Guid.TryParse(tenantId, out var guid) ? guid : Guid.Empty;
        }

        public static BAEndpoint GetConfiguredEndpoint()
        {
            // A missing app setting leaves the matching property null.
            return new BAEndpoint
            {
                BaseUrl = ConfigurationManager.AppSettings["zenririxBA.BaseUrl"],
                ApiKey = ConfigurationManager.AppSettings["zenririxBA.ApiKey"]
            };
        }

        #endregion
    }
}
