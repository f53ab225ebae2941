namespace zenririx.PartnerPortal.Connectors
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Contains helper methods for connectors development.
    /// </summary>
    public static class ConnectorsHelper
    {
        /// <summary>
        /// Gets a value indicating whether the provided site URL is web site approved, meaning that this site has web parts added by Zenririx Partner Portal.
        /// </summary>
        /// <param name="siteUrl">URL to the site to be checked.</param>
        /// <param name="approvedSites">Collection of sites that have web parts added by Zenririx Partner Portal.</param>
        /// <returns>True if site URL is web part approved (that is, was registered as site that has web parts added by Zenririx Partner Portal.</returns>
        public static bool IsSiteApproved(string siteUrl, IEnumerable<string> approvedSites)
        {
            // Returns false when approvedSites is empty. A null entry in approvedSites throws,
            // since Equals is called on each entry. A null siteUrl matches nothing. Invariant
            // culture comparison keeps the outcome the same whatever culture the server runs
            // under.
            return approvedSites.Any(s => s.Equals(siteUrl, System.StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
