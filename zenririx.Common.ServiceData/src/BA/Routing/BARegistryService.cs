/*
 * A static client for the portal's routing endpoints, with no state shared between calls other
 * than the timeout constant. Each public method builds a URL from portalUrl with any trailing
 * slash trimmed, sends one request, and reads the body as text. It then passes the response to
 * CheckResponse, which throws on any non-success status, and only after that deserializes the
 * body. GET and DELETE calls are built inline. The upsert and status-change calls both go through
 * SendAsync, which POSTs a JSON body and returns the route-change record.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerUtilities.Helpers;

namespace zenririx.Common.ServiceData.BA.Routing
{
    /// <summary>
    /// Typed client for the Back-Office portal's /ba/internal/routing API —
    /// the server-side routing registry.
    ///
    /// Auth: the portal key passed in as apiKey (InternalApiHelper.GetClient).
    /// </summary>
    public static class BARegistryService
    {
        /// <summary>
        /// Applied to every per-call client, so each request may wait up to 60 seconds before the
        /// client gives up.
        /// </summary>
        public const int DefaultTimeoutInSeconds = 60;

        /// <summary>
        /// Route lookup for a (tenant, site) key: null when the response body is
        /// empty or "null".
        /// </summary>
        public static async Task<BackgroundServiceRoute> GetRouteAsync(string portalUrl, string apiKey, Guid tenantId, string siteUrl, bool tenantDefault = false)
        {
            // A null siteUrl is sent as an empty value, so the siteUrl key is always present.
            // tenantDefault is written as the text "True" or "False".
            string url = $"{portalUrl.TrimEnd('/')}/ba/internal/routing/routes/{tenantId}?siteUrl={HttpUtility.UrlEncode(siteUrl ?? string.Empty)}&tenantDefault={tenantDefault}";
            // Each call creates its own client from the api key and disposes it when the using
            // block ends.
            using (HttpClient Client = InternalApiHelper.GetClient(apiKey))
            {
                Client.Timeout = TimeSpan.FromSeconds(DefaultTimeoutInSeconds);
                HttpResponseMessage HttpResult = await Client.GetAsync(new Uri(url)).ConfigureAwait(false);
                // The body is read before the status check so that CheckResponse can put the
                // server's error text into the exception.
                string JsonString = await HttpResult.Content.ReadAsStringAsync().ConfigureAwait(false);
                CheckResponse(HttpResult, JsonString, "get-route");
                // The comparison is made on the trimmed body, so a body such as " null" followed
                // by a newline yields null instead of being passed to the deserializer.
                return string.IsNullOrWhiteSpace(JsonString) || "null" == JsonString.Trim() ? null : JsonConvert.DeserializeObject<BackgroundServiceRoute>(JsonString);
            }
        }

        /// <summary>Lists the routes for a tenant. Empty list when the response body is empty or "null".</summary>
        public static async Task<List<BackgroundServiceRoute>> GetRoutesAsync(string portalUrl, string apiKey, Guid tenantId)
        {
            string url = $"{portalUrl.TrimEnd('/')}/ba/internal/routing/tenant/{tenantId}/routes";
            using (HttpClient Client = InternalApiHelper.GetClient(apiKey))
            {
                Client.Timeout = TimeSpan.FromSeconds(DefaultTimeoutInSeconds);
                HttpResponseMessage HttpResult = await Client.GetAsync(new Uri(url)).ConfigureAwait(false);
                string JsonString = await HttpResult.Content.ReadAsStringAsync().ConfigureAwait(false);
                CheckResponse(HttpResult, JsonString, "get-tenant-routes");
                // Callers get an empty list rather than null when the server returns nothing.
                return string.IsNullOrWhiteSpace(JsonString) || "null" == JsonString.Trim() ? new List<BackgroundServiceRoute>() : JsonConvert.DeserializeObject<List<BackgroundServiceRoute>>(JsonString);
            }
        }

        /// <summary>
        /// Resolves a route to a concrete callable endpoint. Null when the response
        /// body is empty or "null".
        /// </summary>
        public static async Task<BAEndpoint> ResolveRouteAsync(string portalUrl, string apiKey, Guid tenantId, string siteUrl)
        {
            // The site URL is URL-encoded so that characters such as '&' or '/' inside it do not
            // break the query string.
            string url = $"{portalUrl.TrimEnd('/')}/ba/internal/routing/routes/{tenantId}/resolve?siteUrl={HttpUtility.UrlEncode(siteUrl ?? string.Empty)}";
            using (HttpClient Client = InternalApiHelper.GetClient(apiKey))
            {
                Client.Timeout = TimeSpan.FromSeconds(DefaultTimeoutInSeconds);
                HttpResponseMessage HttpResult = await Client.GetAsync(new Uri(url)).ConfigureAwait(false);
                string JsonString = await HttpResult.Content.ReadAsStringAsync().ConfigureAwait(false);
                CheckResponse(HttpResult, JsonString, "resolve-route");
                return string.IsNullOrWhiteSpace(JsonString) || "null" == JsonString.Trim() ? null : JsonConvert.DeserializeObject<BAEndpoint>(JsonString);
            }
        }

        /// <summary>
        /// Registers — or re-points / reactivates / disables — the (tenant, site)
        /// mapping.
        /// </summary>
        public static Task<BackgroundServiceRouteChange> UpsertRouteAsync(string portalUrl, string apiKey, Guid tenantId, string siteUrl, bool tenantDefault, string baseUrl, string instanceApiKey, string status)
            => SendAsync(portalUrl, apiKey, "ba/internal/routing/routes", new { tenantId, siteUrl, tenantDefault, baseUrl, instanceApiKey, status }, "upsert-route");

        /// <summary>
        /// Status-only change (disable / reactivate) of the (tenant, site) mapping.
        /// </summary>
        public static Task<BackgroundServiceRouteChange> SetStatusAsync(string portalUrl, string apiKey, Guid tenantId, string siteUrl, bool tenantDefault, string status)
            => SendAsync(portalUrl, apiKey, "ba/internal/routing/routes/status", new { tenantId, siteUrl, tenantDefault, status }, "set-route-status");

        /// <summary>
        /// Deletes the mapping; returns the server's Removed flag.
        /// </summary>
        public static async Task<bool> RemoveRouteAsync(string portalUrl, string apiKey, Guid tenantId, string siteUrl)
        {
            // The DELETE request carries its key in the query string, because this request sends
            // no body.
            string url = $"{portalUrl.TrimEnd('/')}/ba/internal/routing/routes?tenantId={tenantId}&siteUrl={HttpUtility.UrlEncode(siteUrl ?? string.Empty)}";
            using (HttpClient Client = InternalApiHelper.GetClient(apiKey))
            {
                Client.Timeout = TimeSpan.FromSeconds(DefaultTimeoutInSeconds);
                HttpResponseMessage HttpResult = await Client.DeleteAsync(new Uri(url)).ConfigureAwait(false);
                string JsonString = await HttpResult.Content.ReadAsStringAsync().ConfigureAwait(false);
                CheckResponse(HttpResult, JsonString, "remove-route");
                // The anonymous template only reads a Removed field, and Newtonsoft matches
                // property names without regard to case. A body that deserializes to null counts
                // as not removed.
                var Body = JsonConvert.DeserializeAnonymousType(JsonString, new { Removed = false });
                return Body != null && Body.Removed;
            }
        }

        /// <summary>
        /// Shared POST path for the upsert and status calls. The path is passed without a leading
        /// slash because the URL adds one. The anonymous body keeps the caller's parameter names as
        /// JSON keys, for example tenantId and siteUrl.
        /// </summary>
        private static async Task<BackgroundServiceRouteChange> SendAsync(string portalUrl, string apiKey, string path, object body, string operation)
        {
            string url = $"{portalUrl.TrimEnd('/')}/{path}";
            using (HttpClient Client = InternalApiHelper.GetClient(apiKey))
            {
                Client.Timeout = TimeSpan.FromSeconds(DefaultTimeoutInSeconds);
                var Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                HttpResponseMessage HttpResult = await Client.PostAsync(new Uri(url), Content).ConfigureAwait(false);
                string JsonString = await HttpResult.Content.ReadAsStringAsync().ConfigureAwait(false);
                CheckResponse(HttpResult, JsonString, operation);
                return JsonConvert.DeserializeObject<BackgroundServiceRouteChange>(JsonString);
            }
        }

        /// <summary>
        /// Returns silently on any 2xx status and otherwise always throws. For example, a 404 on a
        /// remove call whose body is {"Message":"Route not found"} throws "BARegistryService
        /// remove-route failed (404): Route not found".
        /// </summary>
        private static void CheckResponse(HttpResponseMessage response, string jsonString, string operation)
        {
            if (response.IsSuccessStatusCode)
                return;

            // The raw body is the fallback, so a plain-text or HTML error page still shows up in
            // the exception text.
            string reason = jsonString;
            // A body that is not JSON makes the deserializer throw. The catch lets the raw text
            // stand instead of hiding the HTTP failure behind a parse error.
            try
            {
                var Body = JsonConvert.DeserializeAnonymousType(jsonString, new { Message = string.Empty });
                if (Body != null && !string.IsNullOrWhiteSpace(Body.Message))
                    reason = Body.Message;
            }
            catch (Exception)
            {
                // Keep the raw body when it isn't the portal's {Message} shape.
            }

            // Casting the status to int puts the numeric code, such as 500, in the message instead
            // of the enum name.
            throw new Exception(string.Format("BARegistryService {0} failed ({1}): {2}", operation, (int)response.StatusCode, reason));
        }
    }
}
