/*
 * Wraps a remote site transfer API in static HTTP calls that check site availability, read
 * inventory, tenant sites and connector state, export and import site and connector-list payloads,
 * and delete sites. Each public method builds its URL from the endpoint's base URL, a route
 * constant and URL-encoded query values. It then opens its own client from InternalApiHelper with
 * the endpoint's API key and a per-call timeout. Typed reads go through ExecuteApiAsync, which
 * throws on a non-success status and hands the body to ParseResult to unwrap a ServiceResponse
 * envelope. Exports return the raw body, while imports and deletes parse a SiteTransferReport.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using zenririx.Common.ServiceData.BA.Routing;
using zenririx.SPApps.Common.ServerUtilities.Helpers;

namespace zenririx.Common.ServiceData.BA.SiteTransfer
{
    public static class BASiteTransferService
    {
        /// <summary>
        /// In seconds. Every method except CheckAvailabilityAsync defaults to this; that one
        /// defaults to 60.
        /// </summary>
        public const int DefaultTimeoutInSeconds = 300;

        public static async Task<SiteAvailability> CheckAvailabilityAsync(BAEndpoint endpoint, string siteUrl, int timeoutInSeconds = 60)
        {
            // TrimEnd keeps a base URL that ends in a slash from giving a double slash before the
            // route. siteUrl is encoded so that any '?', '&' or '/' in it can't split or end the
            // query. Unlike the other methods, this request sends no X-API-Version header.
            var url = $"{endpoint.BaseUrl.TrimEnd('/')}/{BASiteTransferRoutes.AvailabilityCheck}?siteUrl={System.Web.HttpUtility.UrlEncode(siteUrl)}";

            using (var client = InternalApiHelper.GetClient(endpoint.ApiKey))
            {
                // HttpClient rejects a Timeout change once a request has started, so it is set
                // before the call.
                client.Timeout = TimeSpan.FromSeconds(timeoutInSeconds);

                HttpResponseMessage response;
                // Only the send is guarded: timeouts, DNS and connection failures become an
                // unavailable result carrying the exception message. A failure while reading the
                // body below still propagates.
                try
                {
                    response = await client.GetAsync(new Uri(url)).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    return new SiteAvailability
                    {
                        BaseUrl = endpoint.BaseUrl,
                        SiteUrl = siteUrl,
                        IsAvailable = false,
                        Message = ex.Message
                    };
                }

                var raw = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // Non-success statuses don't throw here. The numeric code and the parsed body go
                // to FromValues, which builds the result from them.
                return SiteAvailability.FromValues(endpoint.BaseUrl, siteUrl, (int)response.StatusCode, ParseAvailabilityDetail(raw));
            }
        }

        public static async Task<SiteInventoryDto> GetInventoryAsync(BAEndpoint endpoint, Guid tenantId, string siteUrl, int timeoutInSeconds = BASiteTransferService.DefaultTimeoutInSeconds)
        {
            // Goes through ExecuteApiAsync, so a non-success status or an envelope Error throws
            // rather than returning a partial DTO.
            var url = $"{endpoint.BaseUrl.TrimEnd('/')}/{BASiteTransferRoutes.Inventory}?tenantID={tenantId}&siteUrl={System.Web.HttpUtility.UrlEncode(siteUrl)}";
            return await ExecuteApiAsync<SiteInventoryDto>(url, endpoint.ApiKey, timeoutInSeconds).ConfigureAwait(false);
        }

        public static async Task<TenantSitesDto> GetTenantSitesAsync(BAEndpoint endpoint, Guid tenantId, int timeoutInSeconds = BASiteTransferService.DefaultTimeoutInSeconds)
        {
            var url = $"{endpoint.BaseUrl.TrimEnd('/')}/{BASiteTransferRoutes.TenantSites}?tenantID={tenantId}";
            return await ExecuteApiAsync<TenantSitesDto>(url, endpoint.ApiKey, timeoutInSeconds).ConfigureAwait(false);
        }

        public static async Task<string> ExportAsync(BAEndpoint endpoint, Guid tenantId, string siteUrl, bool includeSecrets = true, int timeoutInSeconds = BASiteTransferService.DefaultTimeoutInSeconds)
        {
            // includeSecrets is written as a lowercase literal because bool.ToString would give
            // "True". It defaults to true, so callers must opt out of exporting secrets.
            var url = $"{endpoint.BaseUrl.TrimEnd('/')}/{BASiteTransferRoutes.ExportSite}?tenantID={tenantId}&siteUrl={System.Web.HttpUtility.UrlEncode(siteUrl)}&includeSecrets={(includeSecrets ? "true" : "false")}";

            using (var client = InternalApiHelper.GetClient(endpoint.ApiKey))
            {
                client.Timeout = TimeSpan.FromSeconds(timeoutInSeconds);
                // Added to this client's default headers, so it goes on the request below.
                client.DefaultRequestHeaders.Add("X-API-Version", "v2");

                var response = await client.GetAsync(new Uri(url)).ConfigureAwait(false);
                var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                // The body is read before the status check so that the thrown message carries the
                // server's error text along with the numeric code, for example "API error 404 @
                // base: ...".
                if (!response.IsSuccessStatusCode)
                    throw new Exception($"API error {(int)response.StatusCode} @ {endpoint.BaseUrl}: {content}");

                // Returned as received: no ServiceResponse unwrapping is done, unlike the import
                // and delete calls.
                return content;
            }
        }

        public static async Task<SiteTransferReport> ImportAsync(BAEndpoint endpoint, Guid tenantId, string siteUrl, Guid customerId, string payload, int timeoutInSeconds = BASiteTransferService.DefaultTimeoutInSeconds)
        {
            var url = $"{endpoint.BaseUrl.TrimEnd('/')}/{BASiteTransferRoutes.ImportSite}?tenantID={tenantId}&siteUrl={System.Web.HttpUtility.UrlEncode(siteUrl)}&customerId={customerId}";

            using (var client = InternalApiHelper.GetClient(endpoint.ApiKey))
            {
                client.Timeout = TimeSpan.FromSeconds(timeoutInSeconds);
                client.DefaultRequestHeaders.Add("X-API-Version", "v2");

                // The payload is sent unchanged as a UTF-8 JSON body. It is not validated here, so
                // malformed JSON is only caught by the server.
                var content = new StringContent(payload, System.Text.Encoding.UTF8, "application/json");
                var response = await client.PostAsync(new Uri(url), content).ConfigureAwait(false);
                var raw = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                    throw new Exception($"API error {response.StatusCode} @ {endpoint.BaseUrl}: {raw}");

                return BASiteTransferService.ParseResult<SiteTransferReport>(raw);
            }
        }

        public static async Task<SiteTransferReport> DeleteAsync(BAEndpoint endpoint, Guid tenantId, string siteUrl, string deleteMethod, int timeoutInSeconds = BASiteTransferService.DefaultTimeoutInSeconds)
        {
            // deleteMethod is URL-encoded and passed through as given; its allowed values are
            // decided by the server.
            var url = $"{endpoint.BaseUrl.TrimEnd('/')}/{BASiteTransferRoutes.DeleteSite}?tenantID={tenantId}&siteUrl={System.Web.HttpUtility.UrlEncode(siteUrl)}&deleteMethod={System.Web.HttpUtility.UrlEncode(deleteMethod)}";

            using (var client = InternalApiHelper.GetClient(endpoint.ApiKey))
            {
                client.Timeout = TimeSpan.FromSeconds(timeoutInSeconds);
                client.DefaultRequestHeaders.Add("X-API-Version", "v2");

                // Even a success status is not enough: ParseResult still throws if the returned
                // envelope holds an Error.
                var response = await client.DeleteAsync(new Uri(url)).ConfigureAwait(false);
                var raw = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                    throw new Exception($"API error {response.StatusCode} @ {endpoint.BaseUrl}: {raw}");

                return BASiteTransferService.ParseResult<SiteTransferReport>(raw);
            }
        }

        public static async Task<string> ExportConnectorListAsync(BAEndpoint endpoint, Guid tenantId, int timeoutInSeconds = BASiteTransferService.DefaultTimeoutInSeconds)
        {
            // Tenant-wide, so unlike the site export there is no siteUrl and no includeSecrets
            // parameter.
            var url = $"{endpoint.BaseUrl.TrimEnd('/')}/{BASiteTransferRoutes.ExportConnectorList}?tenantID={tenantId}";

            using (var client = InternalApiHelper.GetClient(endpoint.ApiKey))
            {
                client.Timeout = TimeSpan.FromSeconds(timeoutInSeconds);
                client.DefaultRequestHeaders.Add("X-API-Version", "v2");

                var response = await client.GetAsync(new Uri(url)).ConfigureAwait(false);
                var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                    throw new Exception($"API error {(int)response.StatusCode} @ {endpoint.BaseUrl}: {content}");

                return content;
            }
        }

        public static async Task<SiteTransferReport> ImportConnectorListAsync(BAEndpoint endpoint, Guid tenantId, string payload, int timeoutInSeconds = BASiteTransferService.DefaultTimeoutInSeconds)
        {
            var url = $"{endpoint.BaseUrl.TrimEnd('/')}/{BASiteTransferRoutes.ImportConnectorList}?tenantID={tenantId}";

            using (var client = InternalApiHelper.GetClient(endpoint.ApiKey))
            {
                client.Timeout = TimeSpan.FromSeconds(timeoutInSeconds);
                client.DefaultRequestHeaders.Add("X-API-Version", "v2");

                // Same flow as ImportAsync, but the POST is scoped only by tenant.
                var content = new StringContent(payload, System.Text.Encoding.UTF8, "application/json");
                var response = await client.PostAsync(new Uri(url), content).ConfigureAwait(false);
                var raw = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                    throw new Exception($"API error {response.StatusCode} @ {endpoint.BaseUrl}: {raw}");

                return BASiteTransferService.ParseResult<SiteTransferReport>(raw);
            }
        }

        public static async Task<Connectors.ConnectorProvisionStateDto> GetConnectorStateAsync(BAEndpoint endpoint, Guid tenantId, int timeoutInSeconds = BASiteTransferService.DefaultTimeoutInSeconds)
        {
            // Typed read through ExecuteApiAsync; a failure throws instead of returning an empty
            // state object.
            var url = $"{endpoint.BaseUrl.TrimEnd('/')}/{BASiteTransferRoutes.ConnectorState}?tenantID={tenantId}";
            return await ExecuteApiAsync<Connectors.ConnectorProvisionStateDto>(url, endpoint.ApiKey, timeoutInSeconds).ConfigureAwait(false);
        }

        /// <summary>
        /// Shared GET path for the typed reads. The new() constraint is needed because ParseResult
        /// carries it.
        /// </summary>
        private static async Task<T> ExecuteApiAsync<T>(string url, string apiKey, int timeoutInSeconds) where T : new()
        {
            using (var client = InternalApiHelper.GetClient(apiKey))
            {
                client.Timeout = TimeSpan.FromSeconds(timeoutInSeconds);
                client.DefaultRequestHeaders.Add("X-API-Version", "v2");

                var response = await client.GetAsync(new Uri(url)).ConfigureAwait(false);
                var rawResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                    throw new Exception($"API error {response.StatusCode} @ {url}: {rawResult}");

                return BASiteTransferService.ParseResult<T>(rawResult);
            }
        }

        private static T ParseResult<T>(string rawResult) where T : new()
        {
            // Newtonsoft returns null for an empty body or a bare JSON null, which the check below
            // turns into an exception. Malformed JSON throws a reader exception that propagates
            // unchanged.
            var parsed = JsonConvert.DeserializeObject<ServiceResponse<T>>(rawResult);
            if (parsed == null)
                throw new Exception("Empty or unexpected API response");

            // An Error in the envelope wins over any Result sent with it.
            if (parsed.Error != null)
                throw new Exception(parsed.Error.ErrorMessage);

            // If the envelope has no Result, this is default(T), so null for reference types.
            return parsed.Result;
        }

        private static IDictionary<string, string> ParseAvailabilityDetail(string rawResult)
        {
            // A null or empty body gives null, not an empty dictionary, so callers must handle
            // both.
            if (string.IsNullOrEmpty(rawResult))
                return null;

            try
            {
                // Case-insensitive keys let callers look up "message" or "Message". Names that
                // differ only in case collapse, and the later one wins.
                var objectValue = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                var token = JToken.Parse(rawResult);
                if (token.Type == JTokenType.Object)
                {
                    foreach (var property in ((JObject)token).Properties())
                    {
                        // Nested objects and arrays become their JSON text. For example,
                        // {"state":"ok","count":3} gives state → "ok" and count → "3".
                        objectValue[property.Name] = property.Value?.ToString();
                    }
                }
                else
                {
                    // A body that is valid JSON but not an object, such as the string "busy" or an
                    // array, is kept under "Message".
                    objectValue["Message"] = token.ToString();
                }

                return objectValue;
            }
            catch (Exception)
            {
                // Text that isn't JSON at all, such as a plain error page, is stored unchanged
                // under "Message" instead of failing the availability check.
                return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    ["Message"] = rawResult
                };
            }
        }
    }
}
