/*
 * Finds a site's realm without credentials. GetRealmFromTargetUrl sends a request with an empty
 * bearer token and expects it to be refused, then reads the realm out of the WWW-Authenticate
 * header of that refusal; every other outcome gives null.
 */
using System;
using System.Net;

namespace zenririx.Common.SPAccessProvider
{
    /// <summary>
    /// Discovers the authentication realm (tenant id) of a SharePoint site: an anonymous bearer call to
    /// client.svc is refused with a WWW-Authenticate header that names the realm.
    /// </summary>
    public static class TokenHelper
    {
        private const string BearerAuthorizationHeader = "Bearer realm=\"";

        public static string GetRealmFromTargetUrl(Uri targetApplicationUri)
        {
            var request = (HttpWebRequest)WebRequest.Create(targetApplicationUri.GetLeftPart(UriPartial.Path).TrimEnd('/') + "/_vti_bin/client.svc");
            request.Headers.Add("Authorization: Bearer ");

            try
            {
                using (request.GetResponse())
                {
                }
            }
            catch (WebException e)
            {
                if (e.Response == null)
                {
                    return null;
                }

                string bearerResponseHeader = e.Response.Headers["WWW-Authenticate"];
                if (string.IsNullOrEmpty(bearerResponseHeader))
                {
                    return null;
                }

                int realmIndex = bearerResponseHeader.IndexOf(BearerAuthorizationHeader, StringComparison.Ordinal);
                if (realmIndex < 0)
                {
                    return null;
                }

                // For a header Bearer realm="abc", client_id="x" the realm starts after the
                // opening quote and ends at the next quote, which gives abc; an unclosed quote
                // gives null.
                int realmStart = realmIndex + BearerAuthorizationHeader.Length;
                int realmEnd = bearerResponseHeader.IndexOf('"', realmStart);
                return realmEnd < 0 ? null : bearerResponseHeader.Substring(realmStart, realmEnd - realmStart);
            }

            // Reached only when the request succeeds, and a successful response carries no realm.
            return null;
        }
    }
}
