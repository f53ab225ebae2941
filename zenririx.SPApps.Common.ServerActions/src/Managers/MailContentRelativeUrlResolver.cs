/*
 * Rewrites root-relative src and href values in mail HTML into absolute ones.
 */
using System.Text.RegularExpressions;

namespace zenririx.SPApps.Common.ServerActions.Managers
{
    internal class MailContentRelativeUrlResolver
    {
        public static string MakeAbsoluteUrls(string html, string domain)
        {
            // Group 2 is a quoted value that does not start with http; only a value that begins
            // with / gets the domain prefixed, so "/x.png" becomes domain + "/x.png", while
            // "x.png" stays as it is.
            return Regex.Replace(html, @"(<(?:img|a)[^<]*(?:href|src)\s*=\s*['""])((?!http)[^'""]+)",
                 m => m.Groups[1].Value + (m.Groups[2].Value.StartsWith("/") ? domain + m.Groups[2].Value : m.Groups[2].Value), RegexOptions.IgnoreCase);
        }
    }
}
