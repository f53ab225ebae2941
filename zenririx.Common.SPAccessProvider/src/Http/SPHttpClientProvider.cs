using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using Microsoft.SharePoint.Client;
using zenririx.Common.SPAccessProvider.ContextProviders;

namespace zenririx.Common.SPAccessProvider.Http
{
    public class SPHttpClientProvider
    {
        /// <summary>
        /// Creates an HttpClient suitable for calling the SharePoint REST API, including the X-RequestDigest.
        /// </summary>
        public static HttpClient CreateSharePointAPIRequestClient(HttpRequestMessage request, string siteUrl, ClientContext clientContext)
        {
            // Fetch form digest using a short-lived client so it is NOT reused for the main request.
            using (var digestClient = new HttpClient(CreateHttpClientHandler()))
            {
                // Blocks on the async fetch; the digest client is disposed once it returns.
                string formDigest = ContextInfoHelper.FetchFormDigestAsync(digestClient, siteUrl).GetAwaiter().GetResult();
                request.Headers.Add("X-RequestDigest", formDigest);
            }

            return new HttpClient(CreateHttpClientHandler());
        }

        private static HttpClientHandler CreateHttpClientHandler()
        {
            var httpHandler = new HttpClientHandler();
            httpHandler.PreAuthenticate = true;

            // Uses the same flag as the CSOM context, so REST and CSOM calls authenticate
            // as the same identity.
            if (SP2019DeploymentContextProvider.UseDefaultCredentials)
                httpHandler.UseDefaultCredentials = true;
            else
            {
                httpHandler.UseDefaultCredentials = false;
                httpHandler.Credentials = SP2019DeploymentContextProvider.GetSP2019Credentials();
            }

            return httpHandler;
        }
    }
}
