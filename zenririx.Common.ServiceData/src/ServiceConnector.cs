/*
 * Wraps HTTP calls to a service as static helpers that each get a fresh client from
 * InternalApiHelper.GetClient, send one request and dispose the client when done. Most calls pass
 * the reply through ParseResponse, which turns a success body into a ServiceResponse<T> and any
 * other status into a ServiceResponse<T> carrying only a ServiceError. Non-success HTTP statuses
 * are therefore returned as data, while transport exceptions propagate. PostAsyncRetry catches
 * those caused by name-resolution or connection failures and retries PostAsync with doubling
 * delays. No state is shared between calls.
 */
namespace zenririx.Common.ServiceData
{
    using Microsoft.AspNet.SignalR.Client.Http;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using Newtonsoft.Json.Linq;
    using zenririx.Common.ServiceData.SolutionManagement;
    using zenririx.SPApps.Common.ServerUtilities.Helpers;
    using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
    using System;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Runtime.ExceptionServices;
    using System.Threading.Tasks;

    public class ServiceConnector
    {
        #region Methods

        #region GetAsync

        public async static Task<ServiceResponse<T>> GetAsync<T>(string url, string apiKey = null)
            where T : new()
        {
            using (var client = InternalApiHelper.GetClient(apiKey))
            {
                var response = await client.GetAsync(new Uri(url)).ConfigureAwait(false);
                return await ParseResponse<T>(response);
            }
        }

        /// <summary>
        /// Retries the operation up to retryCount times using exponential backoff.
        /// </summary>
        /// <param name="retryCount">The number of attempts to try the operation before failing</param>
        /// <param name="delay">The delay in milliseconds before trying the first retry</param>
        public async static Task<ServiceResponse<T>> PostAsyncRetry<T>(string url, object args, int retryCount = 10, int delay = 500, string apiKey = null)
            where T : new()
        {
            // retries counts failed attempts, so retryCount is the total number of tries; with
            // retryCount 0 or less the loop is skipped and the final exception is thrown at once.
            int retries = 0;
            int currentDelay = delay;

            while (retries < retryCount)
            {
                try
                {
                    // PostAsync returns non-success statuses as a response with Error set instead
                    // of throwing, so those come back here without a retry; only thrown exceptions
                    // reach the handlers below.
                    return await PostAsync<T>(url, args, null, null, apiKey);
                }
                catch (System.Net.WebException ex)
                {
                    // Only DNS and connect failures are retried; a WebException with any other
                    // status is rethrown unchanged.
                    if (ex.Status == System.Net.WebExceptionStatus.NameResolutionFailure
                      || ex.Status == System.Net.WebExceptionStatus.ConnectFailure)
                    {
                        TelemetryLogger.TrackException(ex, new System.Collections.Generic.Dictionary<string, string>()
                        {
                            { "Message", ex.Message },
                            { "retries", retries.ToString() }
                        });

                        // The wait comes before the failure is counted, so the last failed try is
                        // also followed by a delay before the final throw. With delay 500 the
                        // waits are 500, 1000, 2000 ms and so on; with the default ten tries the
                        // last wait is 500 × 2^9 = 256000 ms.
                        await System.Threading.Tasks.Task.Delay(currentDelay);
                        retries++;
                        currentDelay *= 2;
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (System.Net.Http.HttpRequestException ex)
                {
                    // HttpClient reports transport errors as HttpRequestException, so the same two
                    // statuses are looked for on its inner WebException.
                    var webEx = ex.InnerException as System.Net.WebException;
                    if (webEx != null
                      && (webEx.Status == System.Net.WebExceptionStatus.NameResolutionFailure
                        || webEx.Status == System.Net.WebExceptionStatus.ConnectFailure))
                    {
                        TelemetryLogger.TrackException(ex, new System.Collections.Generic.Dictionary<string, string>()
                        {
                            { "Message", ex.Message },
                            { "exception.webEx.Message", webEx.Message },
                            { "retries", retries.ToString() }
                        });

                        await System.Threading.Tasks.Task.Delay(currentDelay);
                        retries++;
                        currentDelay *= 2;
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            // Reached only after retryCount retryable failures in a row.
            throw new System.Exception(string.Format("Retried too often, failed after {0} attempts.", retryCount));
        }

        #endregion GetAsync

        #region PostAsync

        public async static Task<ServiceResponse<T>> PostAsync<T>(string url, object args,
          TimeSpan? timeout = null, AuthenticationHeaderValue authorization = null, string apiKey = null)
            where T : new()
        {
            using (var client = InternalApiHelper.GetClient(apiKey))
            {
                // The timeout is changed only when one is given; otherwise the client keeps the
                // value it already had.
                if (timeout.HasValue)
                    client.Timeout = timeout.Value;

                // Applied to this client's default headers, which last only for this one request.
                if (authorization != null)
                    client.DefaultRequestHeaders.Authorization = authorization;

                HttpResponseMessage response = await client.PostAsJsonAsync(url, args).ConfigureAwait(false);
                return await ParseResponse<T>(response);
            }
        }

        #endregion PostAsync

        #region PostFileAsync

        public async static Task<ServiceResponse<T>> PostFileAsync<T>(string url, HttpContent httpContent,
          TimeSpan? timeout = null, string apiKey = null)
          where T : new()
        {
            using (var client = InternalApiHelper.GetClient(apiKey))
            {
                if (timeout.HasValue)
                    client.Timeout = timeout.Value;

                HttpResponseMessage response = await client.PostAsync(url, httpContent);
                return await ParseResponse<T>(response);
            }
        }

        #endregion PostFileAsync

        #region GetFileAsync

        /// <summary>
        /// Unlike the other methods, this returns the raw response on success and null on any other
        /// status, with no ParseResponse step; the caller reads the content from the returned
        /// message.
        /// </summary>
        public async static Task<HttpResponseMessage> GetFileAsync<T>(string url,
          TimeSpan? timeout = null, string apiKey = null)
          where T : new()
        {
            using (var client = InternalApiHelper.GetClient(apiKey))
            {
                if (timeout.HasValue)
                    client.Timeout = timeout.Value;

                HttpResponseMessage response = await client.GetAsync(new Uri(url));
                if (response.IsSuccessStatusCode)
                {
                    return response;
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion GetFileAsync

        #region DeleteAsync

        public async static Task<ServiceResponse<T>> DeleteAsync<T>(string url, string apiKey = null)
            where T : new()
        {
            using (var client = InternalApiHelper.GetClient(apiKey))
            {
                var response = await client.DeleteAsync(new Uri(url)).ConfigureAwait(false);
                return await ParseResponse<T>(response);
            }
        }

        #endregion DeleteAsync

        #region PutAsync

        public async static Task<ServiceResponse<T>> PutAsync<T>(string url, object args,
          TimeSpan? timeout = null, string apiKey = null)
            where T : new()
        {
            using (var client = InternalApiHelper.GetClient(apiKey))
            {
                if (timeout.HasValue)
                    client.Timeout = timeout.Value;

                HttpResponseMessage response = await client.PutAsJsonAsync(url, args).ConfigureAwait(false);
                return await ParseResponse<T>(response);
            }
        }

        #endregion PutAsync

        #region Private Helper Methods

        /// <summary>
        /// Reads the body first, because both the success path and the error path need it as text.
        /// A success body must itself be a serialized ServiceResponse&lt;T&gt;, not a bare T.
        /// </summary>
        private async static Task<ServiceResponse<T>> ParseResponse<T>(HttpResponseMessage response) where T : new()
        {
            string data = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<ServiceResponse<T>>(data);
            }

            return HandleServiceError<T>(data);
        }

        private static ServiceResponse<T> HandleServiceError<T>(string data) where T : new()
        {
            string message = String.Empty;
            // Only bodies that look like a JSON object are parsed; plain text or HTML error pages
            // go straight to the default message.
            if (!String.IsNullOrEmpty(data) && data.TrimStart().StartsWith("{"))
            {
                try
                {
                    // A malformed body is swallowed by the empty catch, and a missing "Message"
                    // property leaves message null; both end in the default text.
                    var jsonData = JsonConvert.DeserializeObject<JObject>(data);
                    message = jsonData?["Message"]?.ToString();
                }
                catch
                {
                    //Do nothing.
                }
            }

            return new ServiceResponse<T>()
            {
                Error = new ServiceError()
                {
                    ErrorMessage = string.IsNullOrEmpty(message) ? "Service not available." : message
                }
            };
        }

        #endregion Private Helper Methods

        #endregion Methods
    }
}
