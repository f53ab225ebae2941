/*
 * Registers, updates, deletes and reads webhook subscriptions on a SharePoint list through REST
 * calls against the web held by one shared ClientContext. Each public method resolves the web URL
 * through GetCurrentWebUrl, builds a request with a JSON Accept header, and gets a client for it
 * from SPHttpClientProvider with that URL and the context. It then sends the request and maps the
 * response. Add, list and single reads throw a diagnostic exception on failure, except that a
 * single read returns null on 404. Update throws on failure, while delete reports failure as
 * false. Update and delete block on the send although their names end in Async.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using zenririx.Common.SPAccessProvider.Diagnostics;
using zenririx.Common.SPAccessProvider.Http;
using zenririx.SPNotifications.Common.Models;

namespace zenririx.SPNotifications.Common.Managers
{
    public class WebHookManager
    {
        /// <summary>
        /// The one context every method reads; it supplies the web URL and is handed to each client
        /// the provider creates.
        /// </summary>
        private ClientContext _clientContext;

        public WebHookManager(ClientContext ctx)
        {
            _clientContext = ctx;
        }

        private ClientContext GetClientContext()
        {
            return _clientContext;
        }

        /// <summary>
        /// Sends a POST carrying the endpoint, client state and expiry, and returns the
        /// subscription SharePoint echoes back. Any non-success status throws, so a returned value
        /// always comes from a successful response.
        /// </summary>
        public async Task<SubscriptionModel> AddListWebHookAsync(string listId, string webHookEndPoint, string clientState, DateTime expirationDate)
        {
            string responseString = default;
            string tenantUrl = GetCurrentWebUrl();
            // The POST goes to the list's subscriptions collection, while the body's Resource names
            // the same list through the Web/Lists path.
            string resource = $"{tenantUrl}/_api/lists(guid'{listId}')/subscriptions";

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, resource);
            httpRequestMessage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            using (var spClient = SPHttpClientProvider.CreateSharePointAPIRequestClient(httpRequestMessage, tenantUrl, GetClientContext()))
            {
                SubscriptionModel data = new SubscriptionModel()
                {
                    Resource = $"{tenantUrl}/_api/Web/Lists(guid'{listId}')",
                    ClientState = clientState,
                    NotificationUrl = webHookEndPoint,
                    ExpirationDateTime = expirationDate
                };

                httpRequestMessage.Content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");

                var response = await spClient.SendAsync(httpRequestMessage);
                if (response.IsSuccessStatusCode)
                {
                    responseString = await response.Content.ReadAsStringAsync();
                }
                else
                {
                    // The exception text carries the resource, endpoint and expiry, the latter in
                    // round-trip "o" format, so a failed registration can be matched to its
                    // inputs.
                    var requestFailure = await SharePointErrorDiagnostics.BuildHttpFailureAsync(
                        "WebHook registration failed.",
                        response,
                        $"Resource={data.Resource}; Endpoint={data.NotificationUrl}; Expires={data.ExpirationDateTime:o}");
                    throw requestFailure;
                }
            }

            // An empty success body yields null instead of a deserialization attempt; Task.Run
            // only moves the parse onto the thread pool.
            return (await Task.Run(() => string.IsNullOrEmpty(responseString) ? null : JsonConvert.DeserializeObject<SubscriptionModel>(responseString)));
        }

        /// <summary>
        /// Changes the endpoint, client state and expiry of an existing subscription with a PATCH.
        /// It returns true on a success status and throws otherwise, so false is never returned.
        /// </summary>
        public bool UpdateListWebHookAsync(string listId, string subscriptionId, string webHookEndPoint, string clientState, DateTime newExpirationDate)
        {
            var tenantUrl = GetCurrentWebUrl();
            string endPoint = $"{tenantUrl}/_api/web/lists(guid'{listId}')/Subscriptions('{subscriptionId}')";

            var httpRequestMessage = new HttpRequestMessage(new HttpMethod("PATCH"), endPoint);

            httpRequestMessage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            using (var spClient = SPHttpClientProvider.CreateSharePointAPIRequestClient(httpRequestMessage, tenantUrl, GetClientContext()))
            {
                // Unlike the add body, no Resource is set here, since the subscription is already
                // addressed by the URL.
                var webhookSubscription = new SubscriptionModel()
                {
                    NotificationUrl = webHookEndPoint,
                    ClientState = clientState,
                    ExpirationDateTime = newExpirationDate,
                };

                httpRequestMessage.Content = new StringContent(JsonConvert.SerializeObject(webhookSubscription),
                    Encoding.UTF8, "application/json");

                var responseTask = spClient.SendAsync(httpRequestMessage);
                // Blocks the calling thread until the send finishes, so the method completes
                // synchronously.
                var response = responseTask.GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode)
                {
                    throw SharePointErrorDiagnostics.BuildHttpFailure("WebHook update failed.", response);
                }

                return true;
            }
        }

        /// <summary>
        /// Every exception, including one from resolving the web URL, is caught and turned into
        /// false. Callers therefore only see a bool and never learn why a delete failed.
        /// </summary>
        public Task<bool> DeleteListWebHookAsync(string listId, string subscriptionId)
        {
            try
            {
                var tenantUrl = GetCurrentWebUrl();
                // Uses the same guid'...' key form as the other calls.
                string endPoint = $"{tenantUrl}/_api/web/lists(guid'{listId}')/Subscriptions('{subscriptionId}')";

                var httpRequestMessage = new HttpRequestMessage(HttpMethod.Delete, endPoint);
                httpRequestMessage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                using (var spClient = SPHttpClientProvider.CreateSharePointAPIRequestClient(httpRequestMessage, tenantUrl, GetClientContext()))
                {
                    // Set before the send, because HttpClient does not allow its timeout to change
                    // once a request has started. It matches the wait below, so both limits are 20
                    // seconds.
                    spClient.Timeout = TimeSpan.FromSeconds(20);
                    // False is returned when the wait times out or the response status is not a
                    // success; a subscription that is already gone (404) counts as deleted.
                    var sendTask = spClient.SendAsync(httpRequestMessage);
                    // The || short-circuits, so Result is read only when the wait finished in
                    // time. A send that faults makes Wait throw, which the catch turns into false.
                    // Example: a 404 yields true, a 500 yields false.
                    if (!sendTask.Wait(TimeSpan.FromSeconds(20))
                        || (!sendTask.Result.IsSuccessStatusCode && sendTask.Result.StatusCode != System.Net.HttpStatusCode.NotFound))
                    {
                        return Task.Run(() => false);
                    }
                    return Task.Run(() => true);
                }
            }
            catch
            {
                return Task.Run(() => false);
            }
        }

        /// <summary>
        /// Makes sure Web.Url is loaded on the shared context before reading it; this may cost a
        /// server round trip on the first call.
        /// </summary>
        private string GetCurrentWebUrl()
        {
            var web = GetClientContext().Web;
            web.EnsureProperty(w => w.Url);
            return web.Url;
        }

        /// <summary>
        /// Lists all subscriptions on the list, addressing it with getbyid instead of the guid
        /// form. The JSON "value" array becomes ResponseModel.Value. A non-success status throws.
        /// </summary>
        public async Task<ResponseModel<SubscriptionModel>> GetListWebHooksAsync(string listId)
        {
            string responseString;
            var tenantUrl = GetCurrentWebUrl();
            string resource = $"{tenantUrl}/_api/web/lists/getbyid('{listId}')/subscriptions";

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, resource);
            httpRequestMessage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            responseString = null;
            using (var spClient = SPHttpClientProvider.CreateSharePointAPIRequestClient(httpRequestMessage, tenantUrl, GetClientContext()))
            {
                var response = await spClient.SendAsync(httpRequestMessage);
                if (response.IsSuccessStatusCode)
                {
                    responseString = await response.Content.ReadAsStringAsync();
                }
                else
                {
                    var requestFailure = await SharePointErrorDiagnostics.BuildHttpFailureAsync(
                        "Enumeration of list webhooks failed.",
                        response);
                    throw requestFailure;
                }
            }
            return await Task.Run(() => (JsonConvert.DeserializeObject<ResponseModel<SubscriptionModel>>(responseString)));
        }

        /// <summary>
        /// Unlike the add and list methods, a 404 is not treated as an error here. It returns null,
        /// so callers can test whether a subscription still exists; any other failure throws.
        /// </summary>
        public async Task<SubscriptionModel> GetListWebHookAsync(string listId, string subscriptionId)
        {
            var tenantUrl = GetCurrentWebUrl();
            string responseString = null;
            string resource = $"{tenantUrl}/_api/lists(guid'{listId}')/subscriptions('{subscriptionId}')";

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, resource);
            httpRequestMessage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            using (var spClient = SPHttpClientProvider.CreateSharePointAPIRequestClient(httpRequestMessage, tenantUrl, GetClientContext()))
            {
                var response = await spClient.SendAsync(httpRequestMessage);
                if (response.IsSuccessStatusCode)
                {
                    responseString = await response.Content.ReadAsStringAsync();
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    //Webhook with provided ID is not found on the list
                    responseString = string.Empty;
                }
                else
                {
                    //Some other issue occurred. Just throw 
                    var requestFailure = await SharePointErrorDiagnostics.BuildHttpFailureAsync(
                        "Retrieval of web-hook configuration failed.",
                        response);
                    throw requestFailure;
                }
            }
            // The empty string set on 404 is what makes this yield null.
            var subscription = string.IsNullOrEmpty(responseString) ? null : JsonConvert.DeserializeObject<SubscriptionModel>(responseString);
            return (await Task.Run(() => subscription));
        }
    }
}
