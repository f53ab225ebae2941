using zenririx.SPApps.Common.ServerAPI.Utilities;
using System;

namespace zenririx.SPNotifications.Common.Providers
{
    /// <summary>
    /// Provdies methods for normalizer
    /// </summary>
    public class SiteUrlNormalizer
    {
        /// <summary>
        /// Normalize the given site url
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <returns></returns>
        public static string NormalizeSiteUrl(string siteUrl, Guid solutionId)
        {
            // An empty solution id means the site URL is used as given, minus any trailing slash.
            if(solutionId == Guid.Empty)
            {
                return siteUrl.TrimEnd('/');
            }

            // For any non-empty solution id, a fixed subsite path is appended.
            return UrlUtility.CombineUrl(siteUrl, "/sites/worklight");
        }
    }
}
