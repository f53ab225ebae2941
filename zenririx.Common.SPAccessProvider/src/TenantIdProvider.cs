/*
 * Resolves a tenant GUID per site origin (scheme plus authority, compared case-insensitively)
 * through the TokenHelper realm lookup and caches it. A found tenant stays cached until Forget is
 * called. A failed lookup is remembered for 60 seconds, and calls within that window return
 * Guid.Empty without querying again. Both caches are concurrent dictionaries, but concurrent
 * callers can each run discovery for the same origin.
 */
using System;
using System.Collections.Concurrent;

namespace zenririx.Common.SPAccessProvider
{
    public static class TenantIdProvider
    {
        public const int FailureCacheTimeoutInSeconds = 60;
        private static readonly ConcurrentDictionary<string, Guid> CachedTenantIds = new ConcurrentDictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
        private static readonly ConcurrentDictionary<string, DateTime> FailedCachedTenantIds = new ConcurrentDictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

        public static Guid GetTenantId(string siteUrl)
        {
            var origin = GetOrigin(siteUrl);
            // Blank or non-absolute URLs return Guid.Empty and are not recorded as failures.
            if (origin == null) return Guid.Empty;

            Guid tenantId;
            if (CachedTenantIds.TryGetValue(origin, out tenantId))
            {
                return tenantId;
            }

            DateTime lastFailureUtc;
            // For example, a failure recorded at 12:00:00 makes calls return Guid.Empty until
            // 12:01:00, after which discovery is retried.
            if (FailedCachedTenantIds.TryGetValue(origin, out lastFailureUtc)
                && DateTime.UtcNow < lastFailureUtc.AddSeconds(FailureCacheTimeoutInSeconds))
            {
                return Guid.Empty;
            }

            Guid discoveredTenantId = TryDiscoverTenantId(origin);
            if (Guid.Empty == discoveredTenantId)
            {
                FailedCachedTenantIds[origin] = DateTime.UtcNow;
                return Guid.Empty;
            }

            // A success also drops any stale failure timestamp for the origin.
            CachedTenantIds[origin] = discoveredTenantId;
            DateTime removedFailureUtc;
            FailedCachedTenantIds.TryRemove(origin, out removedFailureUtc);
            return discoveredTenantId;
        }

        public static void Forget(string siteUrl)
        {
            var origin = GetOrigin(siteUrl);
            if (origin == null) return;
            
            Guid removedTenantId;
            CachedTenantIds.TryRemove(origin, out removedTenantId);
            
            DateTime lastFailureUtc;
            FailedCachedTenantIds.TryRemove(origin, out lastFailureUtc);
        }

        private static Guid TryDiscoverTenantId(string origin)
        {
            try
            {
                Guid tenantId;
                // A realm that is not a GUID, or any exception from the lookup, becomes
                // Guid.Empty, which GetTenantId treats as a failure.
                return Guid.TryParse(TokenHelper.GetRealmFromTargetUrl(new Uri(origin)), out tenantId) ? tenantId : Guid.Empty;
            }
            catch (Exception)
            {
                return Guid.Empty;
            }
        }

        private static string GetOrigin(string siteUrl)
        {
            if (string.IsNullOrWhiteSpace(siteUrl)) return null;

            Uri siteUri;
            if (!Uri.TryCreate(siteUrl, UriKind.Absolute, out siteUri)) return null;
            return siteUri.Scheme + "://" + siteUri.Authority;
        }
    }
}
