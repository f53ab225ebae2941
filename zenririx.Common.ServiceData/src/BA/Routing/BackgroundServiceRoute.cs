using System;

namespace zenririx.Common.ServiceData.BA.Routing
{
    /// <summary>
    /// Client-side view of a routing-registry row from the portal's
    /// /ba/internal/routing API.
    /// </summary>
    public class BackgroundServiceRoute
    {
        public Guid TenantId { get; set; }
        public string SiteUrl { get; set; }
        /// <summary>
        /// Marks the tenant-wide fallback mapping, the one sent as tenantDefault on upsert and
        /// status calls.
        /// </summary>
        public bool IsTenantDefault { get; set; }
        public string BaseUrl { get; set; }
        /// <summary>
        /// Free-form status string passed through from the portal.
        /// </summary>
        public string Status { get; set; }
        public bool IsActive { get; set; }
    }

    /// <summary>
    /// Result of an upsert/status-change: the route in its new state, whether
    /// the key was newly registered, and the previous status.
    /// </summary>
    public class BackgroundServiceRouteChange
    {
        public BackgroundServiceRoute Route { get; set; }
        /// <summary>
        /// True when the upsert registered a new key, false when it changed an existing one.
        /// </summary>
        public bool Created { get; set; }
        /// <summary>
        /// The status before this change.
        /// </summary>
        public string PreviousStatus { get; set; }
    }
}
