/*
 * Provides static helpers that send GET, POST, PUT and DELETE requests to Web API endpoints and
 * wrap the replies in ServiceResponse<T>. Each method gets a client from
 * InternalApiHelper.GetClient inside a using block, sends one request, and most pass the reply to
 * ParseResult. ParseResult deserializes the JSON body into T on success, or hands the body to
 * ParseError, which takes its "ExceptionMessage" field or falls back to a generic message.
 * PostAsyncRetry wraps PostAsync and retries only name-resolution and connection failures,
 * doubling the wait each time. GetAsync and GetFileAsync return null on a non-success status
 * instead of a response carrying an Error.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using System.Net;
using zenririx.SPApps.Common.ServerUtilities.Helpers;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using System.Net.Http.Headers;
using System.Net.Http.Formatting;
using Newtonsoft.Json.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using zenririx.SPApps.Common.ServerUtilities;

namespace zenririx.Common.ServiceData
{
    /// <summary>
    /// A generic service connector class used to call Web API endpoints and retrieve data.
    /// </summary>
    public class ServiceConnector
    {
        /// <summary>
        /// Calls a Web API method using the 'GET' method over HTTP.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public static async Task<ServiceResponse<T>> GetAsync<T>(string url) where T : new()
        {
            // The client is disposed when the using block ends, so each call works with its own
            // client instance.
            using (var client = InternalApiHelper.GetClient())
            {
                HttpResponseMessage response = await client.GetAsync(new Uri(url)).ConfigureAwait(continueOnCapturedContext: false);

                // Unlike the POST, PUT and DELETE helpers, a failed status here yields null rather
                // than a ServiceResponse with Error set, so callers must check for null before
                // reading Result or Error.
                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }

                return await ParseResult<T>(response);
            }
        }

        /// <summary>
        /// Calls a Web API method using the 'POST' method over HTTP and retries the call
        /// after a network connectivity error.
        /// </summary>
        public static async Task<ServiceResponse<T>> PostAsyncRetry<T>(string url, object args, int retryCount = 10, int delay = 500) where T : new()
        {
            // With the defaults of 10 tries and 500 ms, the waits are 500, 1000, 2000 … 256000 ms,
            // about 511500 ms in all before the final exception; a retryCount of 0 or less skips
            // the loop and throws at once.
            int currentRetry = 0;
            while (currentRetry < retryCount)
            {
                try
                {
                    // A non-success HTTP status does not reach the catch blocks, because PostAsync
                    // reports it inside the returned ServiceResponse; only thrown exceptions are
                    // examined.
                    return await PostAsync<T>(url, args);
                }
                catch (System.Net.WebException we)
                {
                    // Only network connectivity issues are retried, every other error is passed on.
                    if (we.Status == WebExceptionStatus.NameResolutionFailure || we.Status == WebExceptionStatus.ConnectFailure)
                    {
                        // log the error
                        TelemetryLogger.TrackException(we, new Dictionary<string, string>() {
                            { "ExceptionMessage", we.Message },
                            { "Retry Number", currentRetry.ToString() }
                        });

                        // wait before the next retry and double the waiting time
                        await Task.Delay(delay);
                        currentRetry++;
                        delay *= 2;
                    }
                    else
                        throw;
                }
                catch (HttpRequestException hre)
                {

                    // HttpClient can report a connectivity failure as an HttpRequestException
                    // wrapping a WebException, so the inner exception is checked for the same two
                    // statuses as the branch above.
                    if (hre.InnerException is WebException we && (we.Status == WebExceptionStatus.NameResolutionFailure || we.Status == WebExceptionStatus.ConnectFailure))
                    {
                        // log the error
                        TelemetryLogger.TrackException(hre, new Dictionary<string, string>() {
                            { "ExceptionMessage", hre.Message },
                            { "InnerExceptionMessage", we.Message },
                            { "Retry Number", currentRetry.ToString() }
                        });

                        // wait before the next retry and double the waiting time
                        await Task.Delay(delay);
                        currentRetry++;
                        delay *= 2;
                    }
                    else
                        throw;
                }
            }

            // Reached only after retryCount retryable failures in a row; the last network
            // exception is not attached.
            throw new Exception(string.Format("An exception with could not be recovered after #{0} tries.", retryCount));
        }

        /// <summary>
        /// Calls a Web API method using the 'POST' method over HTTP.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public static async Task<ServiceResponse<T>> PostAsync<T>(string url, object args, TimeSpan? timeout = null, AuthenticationHeaderValue authorization = null) where T : new()
        {
            using (var client = InternalApiHelper.GetClient())
            {
                // The header goes on this client's defaults, so it applies to the single request
                // sent below.
                if (authorization != null)
                {
                    client.DefaultRequestHeaders.Authorization = authorization;
                }
                var mediaType = new MediaTypeWithQualityHeaderValue("application/json");

                var jsonFormatter = new JsonMediaTypeFormatter();
                // Including default and null values makes every property of args appear in the
                // body, e.g. an int 0 or a null string is sent explicitly instead of being
                // omitted.
                jsonFormatter.SerializerSettings.DefaultValueHandling = DefaultValueHandling.Include;
                jsonFormatter.SerializerSettings.NullValueHandling = NullValueHandling.Include;

                // The runtime type of args drives serialization, so properties of a derived type
                // are included; a null args throws here before any request is sent.
                var content = new ObjectContent(args.GetType(), args, jsonFormatter, mediaType);
                // HttpClient only accepts a Timeout change before its first request, which is why
                // it is set before PostAsync is called.
                if (timeout.HasValue)
                    client.Timeout = timeout.Value;

                // ConfigureAwait(false) lets the continuation run without returning to the
                // caller's synchronization context.
                HttpResponseMessage response = await client.PostAsync(new Uri(url), content).ConfigureAwait(continueOnCapturedContext: false);
                return await ParseResult<T>(response);
            }
        }

        /// <summary>
        /// Calls a Web API method using the 'POST' method over HTTP.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public static async Task<ServiceResponse<T>> PostFileAsync<T>(string url, HttpContent httpContent, TimeSpan? timeout = null) where T : new()
        {
            using (var client = InternalApiHelper.GetClient())
            {
                if (timeout.HasValue)
                    client.Timeout = timeout.Value;

                // The caller builds httpContent, such as a multipart form, and it is sent
                // unchanged.
                HttpResponseMessage response = await client.PostAsync(new Uri(url), httpContent);
                return await ParseResult<T>(response);
            }
        }

        /// <summary>
        /// Calls a Web API method using the 'GET' method over HTTP.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public static async Task<HttpResponseMessage> GetFileAsync<T>(string url, TimeSpan? timeout = null) where T : new()
        {
            using (var client = InternalApiHelper.GetClient())
            {
                if (timeout.HasValue)
                    client.Timeout = timeout.Value;

                // The whole response is returned so the caller can read the body itself; unlike
                // the other helpers, no ParseResult step is applied.
                HttpResponseMessage response = await client.GetAsync(new Uri(url));
                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }

                return response;
            }
        }

        /// <summary>
        /// Calls a Web API method using the 'DELETE' method over HTTP.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public static async Task<ServiceResponse<T>> DeleteAsync<T>(string url) where T : new()
        {
            using (var client = InternalApiHelper.GetClient())
            {
                // A failed status is returned as a ServiceResponse with Error set, not as null.
                HttpResponseMessage response = await client.DeleteAsync(url).ConfigureAwait(continueOnCapturedContext: false);
                return await ParseResult<T>(response);
            }
        }

        /// <summary>
        /// Calls a Web API method using the 'PUT' method over HTTP.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public static async Task<ServiceResponse<T>> PutAsync<T>(string url, object args, TimeSpan? timeout = null) where T : new()
        {
            using (var client = InternalApiHelper.GetClient())
            {
                var mediaType = new MediaTypeWithQualityHeaderValue("application/json");

                var jsonFormatter = new JsonMediaTypeFormatter();
                jsonFormatter.SerializerSettings.DefaultValueHandling = DefaultValueHandling.Include;
                jsonFormatter.SerializerSettings.NullValueHandling = NullValueHandling.Include;

                // Serialized the same way as in PostAsync, with defaults and nulls included.
                var content = new ObjectContent(args.GetType(), args, jsonFormatter, mediaType);
                if (timeout.HasValue)
                    client.Timeout = timeout.Value;

                HttpResponseMessage response = await client.PutAsync(new Uri(url), content).ConfigureAwait(continueOnCapturedContext: false);
                return await ParseResult<T>(response);
            }
        }

        /// <summary>
        /// The body is read once as text and used by both the success and error paths. On success
        /// an empty body deserializes to null, and the typed Result getter then creates a new T on
        /// first read.
        /// </summary>
        private static async Task<ServiceResponse<T>> ParseResult<T>(HttpResponseMessage response) where T : new()
        {
            string responseBodyAsText = await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);

            if (!response.IsSuccessStatusCode)
            {
                return ParseError<T>(responseBodyAsText);
            }

            return new ServiceResponse<T>
            {
                Result = JsonConvert.DeserializeObject<T>(responseBodyAsText)
            };
        }

        /// <summary>
        /// Only a body that begins with "{" after leading whitespace is parsed. For example,
        /// {"ExceptionMessage":"Not found"} yields ErrorMessage "Not found", while an HTML error
        /// page, a JSON object without that key, or malformed JSON gives the generic message.
        /// </summary>
        private static ServiceResponse<T> ParseError<T>(string responseBodyAsText) where T : new()
        {
            string exceptionMessage = string.Empty;

            if (!string.IsNullOrEmpty(responseBodyAsText) && responseBodyAsText.TrimStart().StartsWith("{"))
            {
                try
                {
                    var obj = JsonConvert.DeserializeObject<JObject>(responseBodyAsText);
                    // Both null-conditional steps make a missing key return null instead of
                    // throwing. Any parse exception is swallowed below, so ParseError itself does
                    // not throw.
                    exceptionMessage = obj?["ExceptionMessage"]?.ToString();

                }
                catch
                {

                }
            }

            // Only ErrorMessage is filled; ErrorType is left unset and Result is not assigned.
            return new ServiceResponse<T>
            {
                Error = new ServiceError
                {
                    ErrorMessage = string.IsNullOrEmpty(exceptionMessage) ? "An issue occurred while processing your request." : exceptionMessage
                }
            };
        }
    }
}
