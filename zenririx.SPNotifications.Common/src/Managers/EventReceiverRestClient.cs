/*
 * Lists, creates and deletes SharePoint list event receivers through the REST API. Each public
 * method builds the list's EventReceivers endpoint from the stored site URL and passes it to
 * SendRestRequest. That method attaches a bearer app token to every request. For POST and DELETE
 * it first fetches a form digest over a second client, whose credentials come from BuildHandler.
 * Responses are parsed as verbose OData JSON. Any non-success status becomes an
 * EventReceiverRestException, and a 401 also calls Invalidate for this site on the token provider.
 */
namespace zenririx.SPNotifications.Common.Managers
{
    using Microsoft.IdentityModel.Tokens;
    using Microsoft.SharePoint.Client;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using zenririx.Common.SPAccessProvider.ContextProviders;
    using zenririx.Common.SPAccessProvider.Http;
    using zenririx.SPNotifications.Common.Providers;
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text;

    public class EventReceiverRestClient
    {
        private readonly string siteUrl;

        public EventReceiverRestClient(string webUrl)
        {
            if (string.IsNullOrEmpty(webUrl))
            {
                throw new ArgumentNullException("webUrl");
            }
            // Trailing slashes are trimmed so ListEndpoint can append "/_api/..." without doubling
            // the slash; for example "sites/a/" becomes "sites/a".
            this.siteUrl = webUrl.TrimEnd('/');
        }

        public List<ReceiverInfo> GetReceivers(Guid listId)
        {
            string endpoint = ListEndpoint(listId);
            string response = SendRestRequest(HttpMethod.Get, endpoint, null);
            JObject json = JObject.Parse(response);
            // Verbose OData puts a collection under d.results. When that token is absent, the
            // method returns an empty list rather than throwing.
            JToken nodes = json.SelectToken("d.results");
            var result = new List<ReceiverInfo>();
            if (nodes == null)
            {
                return result;
            }

            foreach (JToken node in nodes)
            {
                result.Add(new ReceiverInfo
                {
                    ReceiverId = (string)node["ReceiverId"],
                    ReceiverName = (string)node["ReceiverName"]
                });
            }
            return result;
        }

        public string AddReceiver(Guid listId, EventReceiverType eventType, string receiverName, string receiverUrl, int sequenceNumber)
        {
            // The __metadata type names the entity being created for the verbose OData endpoint.
            // EventType is sent as the enum's integer value.
            var body = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "__metadata", new Dictionary<string, string> { { "type", "SP.EventReceiverDefinition" } } },
                { "EventType", (int)eventType },
                { "ReceiverName", receiverName },
                { "ReceiverUrl", receiverUrl },
                { "SequenceNumber", sequenceNumber },
                { "Synchronization", 2 }
            });

            string endpoint = ListEndpoint(listId);
            string response = SendRestRequest(HttpMethod.Post, endpoint, body, needsDigest: true);
            JObject json = JObject.Parse(response);
            // The new definition's id is read from the d object. The method returns null if the
            // response does not contain it.
            JToken node = json.SelectToken("d.ReceiverId");
            return node?.ToString();
        }

        public void DeleteReceiver(Guid listId, string receiverId)
        {
            // The id is quoted inside the path, for example EventReceivers('id'), so the request
            // addresses that single definition.
            string endpoint = string.Format("{0}('{1}')", ListEndpoint(listId), receiverId);
            this.SendRestRequest(new HttpMethod("DELETE"), endpoint, null, needsDigest: true);
        }

        private string ListEndpoint(Guid listId)
        {
            return $"{this.siteUrl}/_api/web/lists(guid'{listId}')/EventReceivers";
        }

        private string SendRestRequest(HttpMethod method, string endpoint, string body, bool needsDigest = false)
        {
            // A token is requested on every call, before any digest is fetched.
            string appToken = SharePointAppTokenProvider.GetAccessToken(this.siteUrl);
            string digest = null;

            // Only AddReceiver and DeleteReceiver pass needsDigest. The digest request
            // authenticates through the handler's credentials, not through the bearer token.
            if (needsDigest)
            {
                using (var handler = BuildHandler())
                using (var client = new HttpClient(handler))
                {
                    digest = ContextInfoHelper.FetchFormDigestAsync(client, this.siteUrl).GetAwaiter().GetResult();
                }
            }

            // Default credentials are switched off here, so this request authenticates only
            // through the Authorization header set below.
            using (var netHandler = new HttpClientHandler { UseDefaultCredentials = false })
            using (var httpClient = new HttpClient(netHandler))
            using (var request = new HttpRequestMessage(method, endpoint))
            {
                request.Headers.Accept.Add(MediaTypeWithQualityHeaderValue.Parse("application/json;odata=verbose"));
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", appToken);
                if (digest != null)
                {
                    request.Headers.Add("X-RequestDigest", digest);
                }

                // The DELETE verb is also stated in an X-HTTP-Method header.
                if (method.Method == "DELETE")
                {
                    request.Headers.Add("X-HTTP-Method", "DELETE");
                }

                if (body != null)
                {
                    request.Content = new StringContent(body, System.Text.Encoding.UTF8);
                    request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json;odata=verbose");
                }

                HttpResponseMessage response = httpClient.SendAsync(request).GetAwaiter().GetResult();
                // The body is read before the status is checked, so error responses still reach
                // the exception's message and ResponseBody.
                string responseBody = response.Content != null
                    ? response.Content.ReadAsStringAsync().GetAwaiter().GetResult()
                    : string.Empty;
                if (response.IsSuccessStatusCode)
                {
                    return responseBody;
                }

                // After a 401 the token is invalidated, but the request is not retried here; the
                // exception is still thrown.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    SharePointAppTokenProvider.Invalidate(this.siteUrl);
                }

                throw new EventReceiverRestException(method.Method, endpoint, (int)response.StatusCode, response.ReasonPhrase, responseBody, TryGetHeader(response, "SPRequestGuid"));
            }
        }

        private static string TryGetHeader(HttpResponseMessage response, string name)
        {
            // Only the first value of the header is returned. If the header is missing, the result
            // is null.
            if (response.Headers.TryGetValues(name, out var values))
            {
                foreach (var v in values)
                    return v;
            }
            return null;
        }

        private static HttpClientHandler BuildHandler()
        {
            var handler = new HttpClientHandler { PreAuthenticate = true };
            // Either the process identity's default credentials are used, or the explicit
            // credentials supplied by the deployment context provider.
            if (SP2019DeploymentContextProvider.UseDefaultCredentials)
            {
                handler.UseDefaultCredentials = true;
            }
            else
            {
                handler.UseDefaultCredentials = false;
                handler.Credentials = SP2019DeploymentContextProvider.GetSP2019Credentials();
            }

            return handler;
        }

        /// <summary>
        /// Only the id and the name are kept from each receiver in the response; all other fields
        /// are ignored.
        /// </summary>
        public class ReceiverInfo
        {
            public string ReceiverId { get; set; }

            public string ReceiverName { get; set; }
        }
    }
}
