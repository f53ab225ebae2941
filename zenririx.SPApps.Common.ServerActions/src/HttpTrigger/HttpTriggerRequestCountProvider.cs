using System;
using System.Collections.Generic;
using System.Linq;

namespace zenririx.SPApps.Common.ServerAPI.HttpTrigger
{
    /// <summary>
    /// Counts the HTTP requests chained from a web-trigger run: a request a flow sends while it runs
    /// for an incoming web-trigger request carries the incoming count plus one in a header, so the
    /// receiving trigger can tell how many chained requests led to it.
    /// </summary>
    public static class HttpTriggerRequestCountProvider
    {
        public const string TriggerCountKeyHeader = "SB-HttpTrigger-RequestCount";

        /// <summary>
        /// The count to send with a request to the url: the incoming request's count (0 when it has
        /// none) plus one; empty when the url is not an absolute http(s) address.
        /// </summary>
        public static string GetRequestsCount(string url, Dictionary<string, string> requestHeaders)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || !uri.Scheme.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                return string.Empty;
            }
            int count = 0;
            var header = (requestHeaders ?? new Dictionary<string, string>())
                .FirstOrDefault(h => string.Equals(h.Key, TriggerCountKeyHeader, StringComparison.OrdinalIgnoreCase));
            if (header.Value != null)
            {
                int.TryParse(header.Value, out count);
            }
            return (count + 1).ToString();
        }
    }
}
