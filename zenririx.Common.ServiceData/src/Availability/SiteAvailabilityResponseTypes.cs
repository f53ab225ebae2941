namespace zenririx.Common.ServiceData.Availability
{
    /// <summary>
    /// Site Availability States enumerator.
    /// </summary>
    public enum SiteAvailabilityResponseTypes
    {
        /// <summary>
        /// Specified tenant (hostname) is not found.
        /// </summary>
        TenantNotFound,
        /// <summary>
        /// Specified tenant (hostname) is not in approved state.
        /// </summary>
        TenantNotApproved,
        /// <summary>
        /// Specified site relative url is not found.
        /// </summary>
        SiteNotFound,
        /// <summary>
        /// Site is found.
        /// </summary>
        SiteAvalible,
    }
}
