using System;

namespace zenririx.SPApps.Common.ServerAPI.Utilities
{
    /// <summary>
    /// Joins and converts SharePoint URLs: absolute ("https://host/sites/a"), server-relative
    /// ("/sites/a") and relative ("Lists/b").
    /// </summary>
    public static class UrlUtility
    {
        public const string UrlPath_Slash = "/";

        private static readonly char[] InvalidPathChars = { '~', '"', '#', '%', '&', '*', ':', '<', '>', '?', '\\', '{', '|', '}' };

        /// <summary>
        /// Joins two parts with exactly one slash between them: ("/", "a/b") gives "/a/b",
        /// ("https://h/sites/a/", "/Lists/b") gives "https://h/sites/a/Lists/b". An empty part gives
        /// the other one unchanged.
        /// </summary>
        public static string CombineUrl(string baseUrl, string relativeUrl)
        {
            if (string.IsNullOrEmpty(baseUrl))
            {
                return relativeUrl ?? string.Empty;
            }
            if (string.IsNullOrEmpty(relativeUrl))
            {
                return baseUrl;
            }
            return baseUrl.TrimEnd('/') + UrlPath_Slash + relativeUrl.TrimStart('/');
        }

        public static bool IsAbsoluteUrl(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out Uri uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Scheme, host and port of an absolute URL, without a trailing slash: "https://h" for
        /// "https://h/sites/a".
        /// </summary>
        public static string GetHostUrl(string url)
        {
            var uri = new Uri(url, UriKind.Absolute);
            return uri.GetLeftPart(UriPartial.Authority);
        }

        /// <summary>
        /// The server-relative path of an absolute URL ("/sites/a" for "https://h/sites/a/"); any
        /// other text comes back unchanged.
        /// </summary>
        public static string GetRelativeUrl(string url)
        {
            if (!IsAbsoluteUrl(url))
            {
                return url;
            }
            var path = Uri.UnescapeDataString(new Uri(url).AbsolutePath);
            return path.Length > 1 ? path.TrimEnd('/') : path;
        }

        /// <summary>
        /// An absolute URL stays as it is; a server-relative one gets the host of webUrl; a relative
        /// one is joined to webUrl.
        /// </summary>
        public static string EnsureMakeAbsoluteUrl(string url, string webUrl)
        {
            if (string.IsNullOrEmpty(url) || IsAbsoluteUrl(url))
            {
                return url;
            }
            if (url.StartsWith(UrlPath_Slash))
            {
                return CombineUrl(GetHostUrl(webUrl), url);
            }
            return CombineUrl(webUrl, url);
        }

        /// <summary>
        /// The server-relative URL of a file named absolutely, server-relatively or relative to the
        /// web at webAbsoluteUrl.
        /// </summary>
        public static string MakeSiteRelativeUrl(string fileUrl, string webAbsoluteUrl)
        {
            if (IsAbsoluteUrl(fileUrl))
            {
                return GetRelativeUrl(fileUrl);
            }
            if (fileUrl.StartsWith(UrlPath_Slash))
            {
                return fileUrl;
            }
            return CombineUrl(GetRelativeUrl(webAbsoluteUrl), fileUrl);
        }

        /// <summary>
        /// True when the path holds a character SharePoint does not allow in a folder or file path
        /// (~ " # % &amp; * : &lt; &gt; ? \ { | }), i.e. when the path can not be used; its caller
        /// rejects the path on true.
        /// </summary>
        public static bool IsUrlHasValidChars(string url)
        {
            return !string.IsNullOrEmpty(url) && url.IndexOfAny(InvalidPathChars) >= 0;
        }
    }
}
