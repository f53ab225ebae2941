/*
 * Sends the HTTP request described by an HTTPRequestActionData step and records the response body
 * as the step's output. The members are overrides of HTTPRequestBaseAction hooks. GetHttpMethod
 * picks the verb. ShouldPassAuthorizationToken checks the target host against a configured list.
 * CreateHttpClient uses that decision to build either a plain client or a SharePoint-authenticated
 * one, which SendRequest then receives along with the evaluated expression values. SendRequest
 * attaches headers and body and sends the request, and SetResponseOutput wraps whatever response
 * object it is given.
 */
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerAPI.HttpTrigger;
using zenririx.SPApps.Common.ServerExpressions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.HTTPRequest
{
    public class HTTPRequestAction : HTTPRequestBaseAction
    {
        /// <summary>
        /// Set once by the constructor; GetActionData returns this same instance, so the base class
        /// sees the typed step data.
        /// </summary>
        private HTTPRequestActionData _actionData;

        public HTTPRequestAction(HTTPRequestActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            SetData(actionData);
        }
        private HTTPRequestActionData GetData()
        {
            return _actionData;
        }
        private void SetData(HTTPRequestActionData data)
        {
            _actionData = data;
        }
        protected override BaseActionData GetActionData()
        {
            return GetData();
        }

        /// <summary>
        /// Wraps the response in HTTPRequestActionOutputs so the step output exposes it under
        /// ResponseBody.
        /// </summary>
        protected override void SetResponseOutput(object output)
        {
            var outputs = new HTTPRequestActionOutputs
            {
                ResponseBody = output
            };
            SetOutput(outputs);
        }

        /// <summary>
        /// Only absolute URIs can qualify, since a relative URI has no host; the host must match
        /// one entry of the semicolon-separated HTTPAction_AuthTokenUrlParts.
        /// </summary>
        protected override bool ShouldPassAuthorizationToken(Uri requestUri)
        {
            if (!requestUri.IsAbsoluteUri)
                return false;
            string host = requestUri.Host;
            return HTTPRequestBaseAction.HTTPAction_AuthTokenUrlParts.Split(';').Any((string part) => IsHostMatch(host, part));
        }

        /// <summary>
        /// Entries are trimmed and stripped of leading dots, so ".example.com" matches
        /// "example.com" and "api.example.com" but not "badexample.com", because a suffix match
        /// needs a preceding dot; empty entries, such as one from a trailing semicolon, never
        /// match.
        /// </summary>
        private static bool IsHostMatch(string host, string part)
        {
            string domain = (part ?? string.Empty).Trim().TrimStart('.');
            if (domain.Length == 0 || string.IsNullOrEmpty(host))
                return false;
            return string.Equals(host, domain, StringComparison.OrdinalIgnoreCase)
                || host.EndsWith("." + domain, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Either client caps response buffering at MaxResponseContentBufferSize, so reading a
        /// larger response fails instead of being fully buffered.
        /// </summary>
        protected override HttpClient CreateHttpClient(HttpRequestMessage requestMessage, bool shouldPassAuthorizationToken)
        {
            HttpClient httpClient = ((!shouldPassAuthorizationToken) ? new HttpClient() : global::zenririx.Common.SPAccessProvider.Http.SPHttpClientProvider.CreateSharePointAPIRequestClient(requestMessage, this.ExecutionContext.WebUrl, this.ExecutionContext.ClientContext));
            httpClient.MaxResponseContentBufferSize = HTTPRequestConstants.MaxResponseContentBufferSize;
            return httpClient;
        }

        /// <summary>
        /// Literals are tested in order and the first match wins; one branch builds a custom
        /// HttpMethod for a verb with no static property, and null or unmatched types fall back to
        /// GET.
        /// </summary>
        protected override HttpMethod GetHttpMethod()
        {
            string requestType = GetData().RequestType;
            if (requestType == "\u0022")
            {
                return HttpMethod.Get;
            }
            if (requestType == "\u0022")
            {
                return HttpMethod.Post;
            }
            if (requestType == "\u0022")
            {
                return HttpMethod.Put;
            }
            if (requestType == "\u0022")
            {
                return new HttpMethod("\u0022");
            }
            if (requestType == "\u0022")
            {
                return HttpMethod.Delete;
            }
            return HttpMethod.Get;
        }
        
        protected override async Task<HttpResponseMessage> SendRequest(HttpClient httpClient, HttpRequestMessage requestMessage, Dictionary<string, ExpressionEvaluationResult> values, string httpTriggerRequestsCount)
        {
            HttpResponseMessage responseMessage;
            // Attaches the default timeout to the request as a property before any headers or
            // content are set.
            requestMessage.Properties["\u0022"] = HTTPRequestConstants.DefaultTimeout;
            string headerValue;
            // Only the step's header entries ("Headers.<index>.<name>") are sent as headers, so
            // the URL and the body are not; entries with no evaluated value are skipped, so an
            // unset header adds nothing.
            foreach (var keyValuePair in values.Where(e => e.Key.StartsWith(HTTPRequestConstants.Headers + ".") && e.Value != null && e.Value.EvaluationResult != null).ToDictionary(e => e.Key, e => e.Value))
            {
                headerValue = values[keyValuePair.Key].EvaluationResult?.ToString();
                // The header name is the text after the last separator; a name equal to the
                // literal on the next line, ignoring case, is renamed to ContentTypeHeaderKey so
                // the body step below can find it.
                string key = keyValuePair.Key.Substring(keyValuePair.Key.LastIndexOf("\u0022") + 1);
                if (string.Equals(key, "\u0022", StringComparison.OrdinalIgnoreCase))
                {
                    key = HTTPRequestConstants.ContentTypeHeaderKey;
                }
                requestMessage.Headers.Add(key, headerValue);
            }
            // The trigger count header is added only when a count string was supplied.
            if (!string.IsNullOrEmpty(httpTriggerRequestsCount))
            {
                requestMessage.Headers.Add(HttpTriggerRequestCountProvider.TriggerCountKeyHeader, httpTriggerRequestsCount);
            }
            // A body is sent only when its value evaluates to non-whitespace text; the values
            // dictionary must contain this key, or the indexer throws.
            if (!string.IsNullOrWhiteSpace(values["\u0022"].EvaluationResult?.ToString()))
            {
                var bytes = Encoding.UTF8.GetBytes(values["\u0022"].EvaluationResult?.ToString());
                // The limit counts UTF-8 bytes, not characters, so "é" uses two bytes of it.
                if (bytes.Length > HTTPRequestConstants.MaxRequestContentBufferSize)
                {
                    throw new Exception("\u0022");
                }
                requestMessage.Content = new ByteArrayContent(bytes);
                IEnumerable<string> enumerable = null;
                // Copies the Content-Type header onto the content by joining its values and
                // parsing them; if parsing fails, the body is sent without a content type.
                if (requestMessage.Headers.TryGetValues(HTTPRequestConstants.ContentTypeHeaderKey, out enumerable) && MediaTypeHeaderValue.TryParse(string.Join("\u0022", enumerable), out var result))
                {
                    requestMessage.Content.Headers.ContentType = result;
                }
            }
            responseMessage = await httpClient.SendAsync(requestMessage).ConfigureAwait(continueOnCapturedContext: false);
            return responseMessage;
        }
    }
}
