using System.Configuration;
using System.Net.Http;

namespace zenririx.SPApps.Common.ServerUtilities.Helpers
{
    /// <summary>
    /// Clients for the internal APIs. The key given, or else the "InternalApiKey" setting, goes out in
    /// the "SB-ApiKey" header; with neither, requests go out without it. The caller disposes the client.
    /// </summary>
    public static class InternalApiHelper
    {
        public const string ApiKeyHeaderName = "SB-ApiKey";

        public static HttpClient GetClient(string apiKey = null)
        {
            var client = new HttpClient();
            var key = string.IsNullOrEmpty(apiKey) ? ConfigurationManager.AppSettings["InternalApiKey"] : apiKey;
            if (!string.IsNullOrEmpty(key))
            {
                client.DefaultRequestHeaders.Add(ApiKeyHeaderName, key);
            }
            return client;
        }
    }
}
