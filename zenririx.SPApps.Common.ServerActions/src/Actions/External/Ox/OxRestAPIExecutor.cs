/*
 * Sends requests to the Ox REST API with one API key and condenses its error responses into short
 * text. Each request method builds a fresh HttpClient and request, sets the ApiKey and Accept
 * headers, and returns the response without checking its status. Callers test IsSuccessStatusCode
 * and pass the body text to ParseFailedResponse. The base URL is read from configuration on every
 * request.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using zenririx.SPApps.Common.ServerActions.Actions.External.Ox;
using zenririx.SPApps.Common.ServerActions.Actions.External.Ox.Api;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.External.Ox
{
    public class OxRestAPIExecutor
    {
        /// <summary>
        /// Base URL of the Ox REST API: the appSetting "Ox:ApiBaseUrl" (e.g. http://127.0.0.1:8095/api/).
        /// </summary>
        private static string OxApiBaseUrl => System.Configuration.ConfigurationManager.AppSettings["Ox:ApiBaseUrl"];

        private readonly string _apiKey;

        public OxRestAPIExecutor(string apiKey)
        {
            // A null, empty or whitespace key fails at construction, so no request is built
            // without an ApiKey header value.
            if (string.IsNullOrWhiteSpace(apiKey))
            {
                throw new Exception("schätzung9");
            }

            _apiKey = apiKey;
        }

        public async Task<HttpResponseMessage> DuplicateProject(string customerId, string sourceProjectId, OxProject body)
        {
            // Null properties of the body are left out of the JSON, so only the fields a caller
            // set are sent.
            var jsonSerializerSettings = new JsonSerializerSettings()
                                         {
                                             NullValueHandling = NullValueHandling.Ignore
                                         };

            using (var httpClient = new HttpClient())
            {
                // If the 20 seconds elapse, HttpClient throws TaskCanceledException to the caller.
                httpClient.Timeout = TimeSpan.FromSeconds(20);

                using (var request = new HttpRequestMessage())
                {
                    request.RequestUri = new Uri(UrlUtility.CombineUrl(OxApiBaseUrl, $"Customer/{customerId}/Project/{sourceProjectId}/Duplicate"));
                    request.Method = HttpMethod.Post;

                    request.Headers.Add("ApiKey", _apiKey);
                    // HttpRequestHeader.Accept.ToString() yields the header name "Accept".
                    request.Headers.Add(HttpRequestHeader.Accept.ToString(), "application/json");

                    request.Content = new StringContent(JsonConvert.SerializeObject(body, jsonSerializerSettings), Encoding.UTF8, "application/json");

                    // Returning inside the using blocks disposes the client and request after the
                    // send. The response body can still be read afterwards because SendAsync
                    // buffers the content by default.
                    return await httpClient.SendAsync(request);
                }
            }
        }

        public async Task<HttpResponseMessage> UpdateProject(string customerId, string projectId, OxProject body)
        {
            var jsonSerializerSettings = new JsonSerializerSettings()
                                         {
                                             NullValueHandling = NullValueHandling.Ignore
                                         };

            using (var httpClient = new HttpClient())
            {
                // An update may take up to 300 seconds, far longer than the 20 allowed for
                // duplication.
                httpClient.Timeout = TimeSpan.FromSeconds(300);

                using (var request = new HttpRequestMessage())
                {
                    request.RequestUri = new Uri(UrlUtility.CombineUrl(OxApiBaseUrl, $"Customer/{customerId}/Project/{projectId}"));
                    // The update is a POST to the project's own URL, the same URL that GetProject
                    // reads with GET.
                    request.Method = HttpMethod.Post;

                    request.Headers.Add("ApiKey", _apiKey);
                    request.Headers.Add(HttpRequestHeader.Accept.ToString(), "application/json");

                    request.Content = new StringContent(JsonConvert.SerializeObject(body, jsonSerializerSettings), Encoding.UTF8, "application/json");

                    return await httpClient.SendAsync(request);
                }
            }
        }

        public async Task<HttpResponseMessage> GetProject(string customerId, string projectId)
        {
            // No timeout is set here, so HttpClient's default of 100 seconds applies.
            using (var httpClient = new HttpClient())
            {
                using (var request = new HttpRequestMessage())
                {
                    request.RequestUri = new Uri(UrlUtility.CombineUrl(OxApiBaseUrl, $"Customer/{customerId}/Project/{projectId}"));
                    request.Method = HttpMethod.Get;

                    request.Headers.Add("ApiKey", _apiKey);
                    request.Headers.Add(HttpRequestHeader.Accept.ToString(), "application/json");

                    return await httpClient.SendAsync(request);
                }
            }
        }

        /// <summary>
        /// Builds one line from the title followed by any non-blank projectId, customerId, url and
        /// views entries under errors, in that order. For example,
        /// {"title":"Invalid","errors":{"projectId":"Missing"}} gives "Invalid ProjectId: Missing".
        /// </summary>
        public string ParseFailedResponse(string errorBody)
        {
            JObject responseObject;
            try
            {
                responseObject = JObject.Parse(errorBody);
            }
            catch (JsonReaderException)
            {
                // Text that is not valid JSON, such as an HTML page or plain text, is returned
                // unchanged.
                return errorBody;
            }

            var message = responseObject.SelectToken("title");
            var invalidParameters = responseObject.SelectToken("errors");

            var result = new StringBuilder();

            if (message != null)
            {
                result.Append(message);
            }

            if (invalidParameters != null)
            {
                // Token paths are case-sensitive, and any other entries under errors are ignored.
                var projectId = responseObject.SelectToken("errors.projectId");
                if (projectId != null && !string.IsNullOrWhiteSpace(projectId.ToString()))
                {
                    result.Append($" ProjectId: {projectId}");
                }

                var customerId = responseObject.SelectToken("errors.customerId");
                if (customerId != null && !string.IsNullOrWhiteSpace(customerId.ToString()))
                {
                    result.Append($" CustomerId: {customerId}");
                }

                var url = responseObject.SelectToken("errors.url");
                if (url != null && !string.IsNullOrWhiteSpace(url.ToString()))
                {
                    result.Append($" URL: {url}");
                }

                var views = responseObject.SelectToken("errors.views");
                if (views != null && !string.IsNullOrWhiteSpace(views.ToString()))
                {
                    result.Append($" Views: {views}");
                }
            }

            // If neither the title nor a known field was found, as with {"errors":{"name":"x"}},
            // the whole body is returned so that the error text is not lost.
            if (result.Length == 0)
            {
                result.Append(errorBody);
            }

            return result.ToString();
        }
    }
}
