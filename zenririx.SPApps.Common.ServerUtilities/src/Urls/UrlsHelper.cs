using System;
using System.Text.RegularExpressions;
using zenririx.SPApps.Common.ServerAPI.Utilities;

namespace zenririx.SPApps.Common.ServerUtilities.Urls
{
    /// <summary>
    /// Tenant, web and list parts of SharePoint URLs.
    /// </summary>
    public static class UrlsHelper
    {
        private const string ListsSegment = "/Lists/";

        /// <summary>
        /// Collapses runs of slashes into one and drops a trailing slash: "//sites/a//Lists/b/"
        /// gives "/sites/a/Lists/b". "/" stays "/".
        /// </summary>
        public static string NormalizeRelativeUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return url;
            }
            var normalized = Regex.Replace(url, "/{2,}", "/");
            return normalized.Length > 1 ? normalized.TrimEnd('/') : normalized;
        }

        /// <summary>
        /// True for "/sites/a" ("/" then a path), false for absolute URLs, "//host" and relative text.
        /// </summary>
        public static bool IsServerRelativeUrl(string url)
        {
            return !string.IsNullOrEmpty(url) && url.StartsWith("/") && !url.StartsWith("//");
        }

        /// <summary>
        /// The root of the tenant that holds the web: "https://contoso.sharepoint.com" for
        /// "https://contoso.sharepoint.com/sites/a".
        /// </summary>
        public static string GetTenantUrl(string webUrl)
        {
            return UrlUtility.GetHostUrl(webUrl);
        }

        public static string GetHostUrl(string url)
        {
            return UrlUtility.GetHostUrl(url);
        }

        /// <summary>
        /// The server-relative URL of the web a list lives in: the part before "/Lists/" for a list,
        /// else the URL without its last segment (a library): "/sites/a/Lists/Tasks" and
        /// "/sites/a/Shared Documents" both give "/sites/a".
        /// </summary>
        public static string GetWebUrlFromListUrl(string listUrl)
        {
            var relative = NormalizeRelativeUrl(UrlUtility.GetRelativeUrl(listUrl));
            var listsIndex = relative.IndexOf(ListsSegment, StringComparison.OrdinalIgnoreCase);
            if (listsIndex >= 0)
            {
                return listsIndex == 0 ? "/" : relative.Substring(0, listsIndex);
            }
            var lastSlash = relative.LastIndexOf('/');
            return lastSlash <= 0 ? "/" : relative.Substring(0, lastSlash);
        }
    }
}
