/*
 * Manages SharePoint list webhook subscriptions by calling the REST subscriptions endpoint of a
 * list in the web that the shared ClientContext points to. Each public method first resolves the
 * web URL through GetSiteUrl, builds the list or subscription URL from it, and sends one request.
 * Add, update and both get methods go through RetryHelper with a factory that builds a fresh
 * HttpRequestMessage, while delete builds and sends a single request itself under a fixed timeout.
 * Failures in add, update and get are thrown as exceptions built by SharePointErrorDiagnostics,
 * whereas delete reports failure by returning false.
 */
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using zenririx.SPNotifications.Common.Models;
using System;
using System.Collections.Generic;
using System.Text;
using zenririx.Common.SPAccessProvider.Diagnostics;
using zenririx.Common.SPAccessProvider.Http;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace zenririx.SPNotifications.Common.Managers
{
    /// <summary>
    /// WebHook Manager
    /// </summary>
    public class WebHookManager
    {
        /// <summary>
        /// The one context used by every call: it supplies the web URL and is handed to RetryHelper
        /// and SPHttpClientProvider with each request. It is stored as given, without a null check.
        /// </summary>
        private readonly ClientContext _clientContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="WebHookManager"/> class.
        /// </summary>
        /// <param name="ctx"></param>
        public WebHookManager(ClientContext ctx)
        {
            _clientContext = ctx;
        }

        /// <summary>
        /// Gets _clientContext
        /// </summary>
        /// <returns></returns>
        private ClientContext GetClientContext() { return _clientContext; }

        /// <summary>
        /// Add a webhook subscription To the specified list
        /// </summary>
        /// <param name="listId"></param>
        /// <param name="webHookEndPoint"></param>
        /// <param name="clientState"></param>
        /// <param name="expirationDate"></param>
        /// <returns></returns>
        public async Task<SubscriptionModel> AddListWebHookAsync(string listId, string webHookEndPoint, string clientState, DateTime expirationDate)
        {
            // Webhook subscription model
            SubscriptionModel model = new SubscriptionModel();
            // Get the SharePoint url
            string siteUrl = GetSiteUrl();

            // The listId is inserted unescaped between the quotes of getbyid, so a value
            // containing a quote would break the URL.
            model.Resource = $"{siteUrl}/_api/web/lists/getbyid('{listId}')";

            model.ClientState = clientState;
            model.NotificationUrl = webHookEndPoint;
            model.ExpirationDateTime = expirationDate;

            // Serialize WebHook object
            var json = JsonConvert.SerializeObject(model);

            // Create absolute URL
            var absoluteUrl = $"{siteUrl}/_api/web/lists/getbyid('{listId}')/subscriptions";

            // Only assigned after a success status, because a failure throws before the body is
            // read.
            var result = default(string);

            // Create HTTP request
            using (var h4Response = await RetryHelper.SendWithRetryAsync(
                () => new HttpRequestMessage(HttpMethod.Post, absoluteUrl) { Content = new StringContent(json, Encoding.UTF8, "application/json") }, siteUrl, _clientContext,
                "AddListWebHookAsync").ConfigureAwait(false))
            {
                // The thrown failure carries the resource, the notification URL and the expiration
                // in round-trip ("o") format, so a rejected subscription can be matched to its
                // input.
                if (!h4Response.IsSuccessStatusCode)
                {
                    var failure = await SharePointErrorDiagnostics
                        .BuildHttpFailureAsync("AddListWebHookAsync.Request", h4Response, $"Resource={model.Resource}; WebhookUrl={model.NotificationUrl}; ExpirationDateTime={model.ExpirationDateTime:o}")
                        .ConfigureAwait(false);

                    throw failure;
                }

                // Read inside the using block because the response is disposed when it closes. An
                // empty body later yields an empty SubscriptionModel, not null, unlike the get
                // methods.
                result = await h4Response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }

            // Deserialize web response into webhook object
            return await Task.Run(() => string.IsNullOrEmpty(result) ? new SubscriptionModel() : JsonConvert.DeserializeObject<SubscriptionModel>(result));
        }

        /// <summary>
        /// Update WebHook Expiration date
        /// </summary>
        /// <param name="listId"></param>
        /// <param name="subscriptionId"></param>
        /// <param name="webHookEndPoint"></param>
        /// <param name="clientState"></param>
        /// <param name="newExpirationDate"></param>
        /// <returns></returns>
        public bool UpdateListWebHookAsync(string listId, string subscriptionId, string webHookEndPoint, string clientState, DateTime newExpirationDate)
        {
            // Despite its name this method is synchronous. It blocks on the retry task with
            // GetAwaiter().GetResult(), which rethrows the original exception instead of an
            // AggregateException.
            var siteUrl = GetSiteUrl();

            // The subscriptionId is appended as a path segment, so it must be the id returned when
            // the subscription was added.
            var absoluteUrl = $"{siteUrl}/_api/web/lists/getbyid('{listId}')/subscriptions/{subscriptionId}";

            // Serialize webhook object
            var json = JsonConvert.SerializeObject(new SubscriptionModel { NotificationUrl = webHookEndPoint, ClientState = clientState, ExpirationDateTime = newExpirationDate });

            // The PATCH body is built from the notification URL, client state and new expiration
            // only. Resource is not set on this model.
            using (var response = RetryHelper.SendWithRetryAsync(
                () => new HttpRequestMessage(new HttpMethod("PATCH"), absoluteUrl) { Content = new StringContent(json, Encoding.UTF8, "application/json") }, siteUrl, _clientContext,
                "UpdateListWebHookAsync/Request").GetAwaiter().GetResult())
            {
                // A failed status uses the synchronous BuildHttpFailure, since this method cannot
                // await.
                if (!response.IsSuccessStatusCode)
                {
                    throw SharePointErrorDiagnostics.BuildHttpFailure(
                        "UpdateListWebHookAsync/Response",
                        response);
                }
            }

            // Any failure throws, so the method either returns true or throws and never returns
            // false.
            return true;
        }

        /// <summary>
        /// Delete a webhook subscription
        /// </summary>
        /// <param name="listId"></param>
        /// <param name="subscriptionId"></param>
        /// <returns></returns>
        public Task<bool> DeleteListWebHookAsync(string listId, string subscriptionId)
        {
            // The method is not async, so resolving the URL and waiting for the network both run
            // on the calling thread before the returned task is created.
            try
            {
                var siteUrl = GetSiteUrl();

                var absoluteUrl = $"{siteUrl}/_api/web/lists/getbyid('{listId}')/subscriptions/{subscriptionId}";

                // Built once and sent directly rather than through a factory, so this request is
                // never retried.
                var request = new HttpRequestMessage(HttpMethod.Delete, absoluteUrl);
                // Asks for verbose OData JSON. The body is never read, so this only affects what
                // the server sends back.
                request.Headers.Accept.Add(MediaTypeWithQualityHeaderValue.Parse("application/json;odata=verbose"));

                using (var httpClient = SPHttpClientProvider.CreateSharePointAPIRequestClient(request, siteUrl, this._clientContext))
                {
                    // The client timeout matches the 20-second wait below, so the request is
                    // bounded on both sides.
                    httpClient.Timeout = TimeSpan.FromSeconds(20);
                    // Wait with a timeout returns without throwing when time runs out, so a timed-out
                    // wait or a non-success status yields false; a subscription that is already gone
                    // (404) counts as deleted.
                    var sendTask = httpClient.SendAsync(request);
                    if (!sendTask.Wait(TimeSpan.FromSeconds(20)))
                    {
                        return Task.Run(() => false);
                    }
                    // Result is safe to read here because the wait above has already completed.
                    using (var response = sendTask.Result)
                    {
                        if (!response.IsSuccessStatusCode && response.StatusCode != System.Net.HttpStatusCode.NotFound)
                        {
                            return Task.Run(() => false);
                        }
                    }
                }
                // Reached on a 2xx status or on 404, matching the rule stated above.
                return Task.Run(() => true);
            }
            catch
            {
                // Any exception is swallowed and reported as false, including one from GetSiteUrl
                // or a faulted send that Wait rethrows as an AggregateException.
                return Task.Run(() => false);
            }
        }

        /// <summary>
        /// Gets the url of the current web
        /// </summary>
        /// <returns></returns>
        private string GetSiteUrl()
        {
            // Every public method starts here, so this is where the ClientContext is first used.
            var web = GetClientContext().Web;
            // EnsureProperty loads Url from the server only when it is not yet loaded, so later
            // calls reuse the value already on the context's Web.
            web.EnsureProperty(w => w.Url);
            return web.Url;
        }

        /// <summary>
        /// Get List WebHook subscription
        /// </summary>
        /// <param name="listId"></param>
        /// <returns></returns>
        public async Task<ResponseModel<SubscriptionModel>> GetListWebHooksAsync(string listId)
        {
            // No retry or error handling is added around the URL lookup, so a failing context
            // query propagates to the caller.
            var siteUrl = GetSiteUrl();

            var absoluteUrl = $"{siteUrl}/_api/web/lists/getbyid('{listId}')/subscriptions";

            var jsonResult = default(string);
            using (var response = await RetryHelper.SendWithRetryAsync(
                () => new HttpRequestMessage(HttpMethod.Get, absoluteUrl), siteUrl, _clientContext,
                "GetListWebHooksAsync/Request").ConfigureAwait(false))
            {
                // Unlike GetListWebHookAsync, a 404 here is not treated as empty and throws like
                // any other failure.
                if (!response.IsSuccessStatusCode)
                {
                    var failure = await SharePointErrorDiagnostics
                        .BuildHttpFailureAsync("GetListWebHooksAsync/Response", response)
                        .ConfigureAwait(false);

                    throw failure;
                }

                jsonResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }

            // An empty body returns null, otherwise the OData "value" array is mapped to
            // ResponseModel.Value.
            return await Task.Run(() => string.IsNullOrEmpty(jsonResult) ? null : JsonConvert.DeserializeObject<ResponseModel<SubscriptionModel>>(jsonResult));
        }

        /// <summary>
        /// Get List Webhook subscription
        /// </summary>
        /// <param name="listId"></param>
        /// <param name="subscriptionId"></param>
        /// <returns></returns>
        public async Task<SubscriptionModel> GetListWebHookAsync(string listId, string subscriptionId)
        {
            var siteUrl = GetSiteUrl();

            var absoluteUrl = $"{siteUrl}/_api/web/lists/getbyid('{listId}')/subscriptions/{subscriptionId}";

            var jsonResult = default(string);
            using (var response = await RetryHelper.SendWithRetryAsync(
                () => new HttpRequestMessage(HttpMethod.Get, absoluteUrl), siteUrl, _clientContext,
                "GetListWebHookAsync/Request").ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                {
                    // A missing subscription yields an empty result.
                    if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        // An empty string makes the final line return null, so callers get null
                        // for a missing subscription instead of an exception.
                        jsonResult = string.Empty;
                    }
                    else
                    {
                        var failure = await SharePointErrorDiagnostics
                            .BuildHttpFailureAsync("GetListWebHookAsync/Response", response)
                            .ConfigureAwait(false);

                        throw failure;
                    }
                }
                else
                {
                    jsonResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
            }

            // The same null-on-empty rule as GetListWebHooksAsync, so callers must check for null
            // before using the model.
            return await Task.Run(() => string.IsNullOrEmpty(jsonResult) ? null : JsonConvert.DeserializeObject<SubscriptionModel>(jsonResult));
        }
    }
}
