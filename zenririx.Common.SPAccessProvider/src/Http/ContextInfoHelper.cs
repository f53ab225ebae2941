using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace zenririx.Common.SPAccessProvider.Http
{
    public class ContextInfoHelper
    {
        /// <summary>
        /// Fetches the SharePoint form digest by issuing a POST to {siteUrl}/_api/contextinfo.
        /// </summary>
        /// <param name="httpClient">HttpClient configured to reach SharePoint.</param>
        /// <param name="siteUrl">Absolute site URL (e.g. https://sp.example:30443 or https://tenant.sharepoint.com/sites/foo).</param>
        /// <returns>The form digest string.</returns>
        async public static Task<string> FetchFormDigestAsync(HttpClient httpClient, string siteUrl)
        {
            // siteUrl must have no trailing slash, or the path gets a double slash.
            string url = siteUrl + "/_api/contextinfo";
            var request = new HttpRequestMessage(HttpMethod.Post, url);
            // Explicitly request JSON so SP returns the JSON payload (some SP configurations
            // default to odata=verbose when no Accept header is sent).
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            // The status code is not checked; an error page reaches the JSON parse and throws
            // there, or fails the digest check below.
            var response = await httpClient.SendAsync(request).ConfigureAwait(false);
            string responseText = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            var root = JObject.Parse(responseText);
            // Read from the root, which matches the non-verbose JSON shape requested above.
            var digestToken = root["FormDigestValue"];

            var digest = digestToken?.ToString();
            if (string.IsNullOrEmpty(digest))
            {
                throw new Exception("Unable to read FormDigestValue from /_api/contextinfo response.");
            }

            return digest;
        }
    }
}
