/*
 * Builds an HttpClient whose handler sends requests through the system default web proxy with the
 * current process credentials, or connects directly when there is no default proxy.
 */
using System.Net;
using System.Net.Http;

namespace zenririx.PartnerPortal.Shared.HttpRequest
{
    public class ExternalApiHttpClient : HttpClient
    {
        public ExternalApiHttpClient() : base(BuildHttpClientHandler())
        {
        }

        public static HttpClientHandler BuildHttpClientHandler()
        {
            var handler = new HttpClientHandler();
            var proxy = WebRequest.DefaultWebProxy;
            if (proxy != null)
            {
                proxy.Credentials = CredentialCache.DefaultCredentials;
            }

            // With no default proxy, UseProxy is false and Proxy is null, so requests go straight
            // to the target.
            handler.UseProxy = proxy != null;
            handler.Proxy = proxy;

            return handler;
        }
    }
}
