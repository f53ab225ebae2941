/*
 * Sends HTTP requests to SharePoint REST endpoints and returns the responses. The instance methods
 * use the stored ClientContext and web URL to get a bearer token for each send. SendRequest builds
 * one JSON request, SendRequestRetry repeats it with doubling delays on throttling or connection
 * failures, and SendRequestRetrySync blocks on that and deserializes a successful body. The static
 * Get and Post helpers authenticate from a Web's own context, add a request digest, and return the
 * raw body or throw with it. GetErrorMessageFromResponse pulls the message out of an XML OData
 * error body.
 */
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using OfficeDevPnP.Core.Utilities;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace zenririx.PartnerPortal.Shared.HttpRequest
{
    public class SPRestAPIExecutor
    {
        /// <summary>
        /// Both are kept for SendRequest, which builds a new AccessTokenProvider from them on each
        /// call.
        /// </summary>
        public ClientContext Context { get; }
        public string WebUrl { get; }

        public SPRestAPIExecutor(ClientContext context, string webUrl)
        {
            this.Context = context;
            this.WebUrl = webUrl;
        }

        /// <summary>
        /// Blocks the calling thread with GetAwaiter().GetResult(), so exceptions from
        /// SendRequestRetry, the retries-exhausted one included, reach the caller unwrapped. A null
        /// result means either a non-success status or an empty body; the caller can't tell which.
        /// </summary>
        public T SendRequestRetrySync<T>(SPRestAPIParameters parameters) where T : class, new()
        {
            T result = null;
            using (var response = SendRequestRetry(parameters).GetAwaiter().GetResult())
            {
                if (response.IsSuccessStatusCode)
                {
                    string responseStr = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    if (!string.IsNullOrEmpty(responseStr))
                    {
                        result = JsonConvert.DeserializeObject<T>(responseStr);
                    }
                }
            }
            //If Response not Success Return null
            return result;
        }

        /// <summary>
        /// Each pass of the loop is one attempt. Example with RetryCount 3 and RetryDelay 500:
        /// three throttled replies cause waits of 500, 1000 and 2000 ms, then the loop ends and the
        /// exception below is thrown with no fourth attempt.
        /// </summary>
        public async Task<HttpResponseMessage> SendRequestRetry(SPRestAPIParameters parameters)
        {
            int retryCount = 0;
            int retryDelay = parameters.RetryDelay;

            while (retryCount < parameters.RetryCount)
            {
                try
                {
                    var response = await SendRequest(parameters);
                    // Only 429 Too Many Requests and 503 Service Unavailable are retried; every
                    // other status, error codes included, goes back to the caller to check.
                    if (response.StatusCode == (HttpStatusCode)429 || response.StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        await Task.Delay(retryDelay);
                        retryCount++;
                        retryDelay *= 2;
                    }
                    else
                    {
                        return response;
                    }
                }
                catch (WebException ex)
                {
                    // Only DNS and connect failures count as transient; other web errors are
                    // rethrown at once with their stack trace kept.
                    if ((ex.Status == WebExceptionStatus.NameResolutionFailure || ex.Status == WebExceptionStatus.ConnectFailure))
                    {
                        await Task.Delay(retryDelay);
                        retryCount++;
                        retryDelay *= 2;
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (HttpRequestException e)
                {
                    // The same rule for failures surfaced by HttpClient, which can carry the
                    // WebException as its inner exception.
                    var webEx = e.InnerException as WebException;
                    if ((webEx != null && (webEx.Status == WebExceptionStatus.NameResolutionFailure || webEx.Status == WebExceptionStatus.ConnectFailure)))
                    {
                        await Task.Delay(retryDelay);
                        retryCount++;
                        retryDelay *= 2;
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            // Reached when every attempt is used up, or straight away with no request sent when
            // RetryCount is zero or less.
            throw new Exception(string.Format($"Server is unavailable. Maximum retry attempts {parameters.RetryCount} has been attempted."));
        }

        /// <summary>
        /// Builds one JSON request from the parameters and sends it once, with no retry. The
        /// HttpClient and request are disposed after the send, but the returned response is left
        /// for the caller to dispose.
        /// </summary>
        public async Task<HttpResponseMessage> SendRequest(SPRestAPIParameters parameters)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                using (var request = new HttpRequestMessage())
                {
                    request.RequestUri = parameters.RequestUri;
                    request.Method = parameters.Method;
                    request.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                    if(parameters.AdditionalHeaders != null)
                    {
                        for (int i = 0; i < parameters.AdditionalHeaders.Count; i++)
                        {
                            // These go on request.Headers, which accepts only request headers; a
                            // content header name such as Content-Type makes Add throw.
                            request.Headers.Add(parameters.AdditionalHeaders[i].Key, parameters.AdditionalHeaders[i].Value);
                        }
                    }

                    if (parameters.Body != null)
                    {
                        // Serialized with the caller's SerializerSettings; the content type is set
                        // afterwards because StringContent defaults to text/plain.
                        string body = JsonConvert.SerializeObject(parameters.Body, parameters.SerializerSettings);
                        request.Content = new StringContent(body);
                        request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    }

                    // A token is fetched for every send, so each retry attempt asks the provider
                    // again.
                    var tokenProvider = new AccessTokenProvider(Context, WebUrl);
                    string accessToken = tokenProvider.GetAccessToken();
                    httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);

                    return await httpClient.SendAsync(request);
                }
            }
        }

        /// <summary>
        /// Expects an XML OData error whose root element is m:error in the dataservices metadata
        /// namespace, and returns the text of its m:message child. Non-XML content, such as a JSON
        /// body, makes LoadXml throw; XML without that element raises an InvalidOperationException
        /// that quotes the whole content.
        /// </summary>
        public static string GetErrorMessageFromResponse(string content)
        {
            var doc = new XmlDocument();
            doc.LoadXml(content);
            var nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("m", "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata");
            var node = doc.SelectNodes("m:error/m:message", nsmgr);
            if (node.Count == 0)
            {
                throw new InvalidOperationException($"Request has failed. Server response can't be parsed: {content}");
            }

            return node[0].InnerText;
        }

        /// <summary>
        /// Executes a SharePoint SP GET REST API request
        /// </summary>
        /// <param name="web"></param>
        /// <param name="endpoint">Web Url relative endpoint</param>
        /// <returns></returns>
        public static async Task<string> ExecuteSPGetAsync(Web web, string endpoint, string cultureLanguageName = null)
        {
            // Auth is chosen in this order: the context's access token as a bearer header;
            // otherwise SharePointOnlineCredentials, whose auth cookie is put on the handler;
            // otherwise a NetworkCredential on the handler. A non-success status throws an
            // Exception whose message is the response body.
            string returnObject = null;
            var accessToken = web.Context.GetAccessToken();

            using (HttpClientHandler handler = new HttpClientHandler())
            {
                // Loads web.Url if the context hasn't loaded it yet, since both the cookie URI and
                // the request URL are built from it.
                web.EnsureProperty(w => w.Url);
                if (string.IsNullOrEmpty(accessToken))
                {
                    var ctx = web.Context;
                    if (ctx.Credentials is SharePointOnlineCredentials)
                    {
                        handler.Credentials = ctx.Credentials;
                        handler.CookieContainer.SetCookies(new Uri(web.Url), ((SharePointOnlineCredentials)ctx.Credentials).GetAuthenticationCookie(new Uri(web.Url)));
                    }
                }

                using (HttpClient httpClient = new PnPHttpProvider(handler))
                {
                    // The endpoint is appended as is, so it must start with a slash: a web URL
                    // ending in /sites/a plus /_api/web/lists gives .../sites/a/_api/web/lists.
                    var restUrl = web.Url + endpoint;

                    HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, restUrl);

                    request.Headers.Add("accept", "application/json;odata=nometadata");

                    if (!string.IsNullOrEmpty(accessToken))
                    {
                        request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
                    }
                    else if (web.Context.Credentials is System.Net.NetworkCredential)
                    {
                        // Set before the first SendAsync, as a handler's settings can't change
                        // once it has sent a request.
                        handler.Credentials = web.Context.Credentials as System.Net.NetworkCredential;
                    }

                    // A request digest is fetched and sent on every call, GET included.
                    var contextToken = await (web.Context as ClientContext).GetRequestDigestAsync().ConfigureAwait(false);
                    request.Headers.Add("X-RequestDigest", contextToken);

                    if (!string.IsNullOrWhiteSpace(cultureLanguageName))
                    {
                        // Sent only when a culture name such as de-DE is given.
                        request.Headers.Add("Accept-Language", cultureLanguageName);
                    }

                    HttpResponseMessage response = await httpClient.SendAsync(request, new System.Threading.CancellationToken());

                    if (response.IsSuccessStatusCode)
                    {
                        var spRestResult = await response.Content.ReadAsStringAsync();
                        if (spRestResult != null)
                        {
                            try
                            {
                                returnObject = spRestResult;
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    else
                    {
                        throw new Exception(await response.Content.ReadAsStringAsync());
                    }
                }

            }

            return await Task.Run(() =>
            {
                return returnObject;
            });
        }

        /// <summary>
        /// Executes a SharePoint SP POST REST API request
        /// </summary>
        /// <param name="web"></param>
        /// <param name="endpoint">Web Url relative endpoint</param>
        /// <returns></returns>
        public static async Task<string> ExecuteSPPostAsync(Web web, string endpoint, string payload, string cultureLanguageName = null)
        {
            // Same authentication, digest and error handling as ExecuteSPGetAsync, but sends a
            // POST whose body is the payload string.
            string returnObject = null;
            var accessToken = web.Context.GetAccessToken();

            using (HttpClientHandler handler = new HttpClientHandler())
            {
                web.EnsureProperty(w => w.Url);
                if (string.IsNullOrEmpty(accessToken))
                {
                    var ctx = web.Context;
                    if (ctx.Credentials is SharePointOnlineCredentials)
                    {
                        handler.Credentials = ctx.Credentials;
                        handler.CookieContainer.SetCookies(new Uri(web.Url), ((SharePointOnlineCredentials)ctx.Credentials).GetAuthenticationCookie(new Uri(web.Url)));
                    }
                }

                using (HttpClient httpClient = new PnPHttpProvider(handler))
                {
                    var restUrl = web.Url + endpoint;

                    HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, restUrl);

                    request.Headers.Add("accept", "application/json;odata=nometadata");

                    if (!string.IsNullOrEmpty(accessToken))
                    {
                        request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
                    }
                    else if (web.Context.Credentials is System.Net.NetworkCredential)
                    {
                        handler.Credentials = web.Context.Credentials as System.Net.NetworkCredential;
                    }

                    var contextToken = await (web.Context as ClientContext).GetRequestDigestAsync().ConfigureAwait(false);
                    request.Headers.Add("X-RequestDigest", contextToken);

                    if (!string.IsNullOrWhiteSpace(cultureLanguageName))
                    {
                        request.Headers.Add("Accept-Language", cultureLanguageName);
                    }

                    // The payload must already be serialized JSON; when it is null or empty the
                    // POST goes out with no body.
                    if (!string.IsNullOrEmpty(payload))
                    {
                        var payloadContent = new StringContent(payload);

                        // The parsed value carries the odata=nometadata and charset=utf-8
                        // parameters into the Content-Type header.
                        System.Net.Http.Headers.MediaTypeHeaderValue.TryParse("application/json;odata=nometadata;charset=utf-8", out System.Net.Http.Headers.MediaTypeHeaderValue contentType);
                        payloadContent.Headers.ContentType = contentType;
                        request.Content = payloadContent;
                    }

                    HttpResponseMessage response = await httpClient.SendAsync(request, new System.Threading.CancellationToken());

                    if (response.IsSuccessStatusCode)
                    {
                        var spRestResult = await response.Content.ReadAsStringAsync();
                        if (spRestResult != null)
                        {
                            try
                            {
                                returnObject = spRestResult;
                            }
                            catch (Exception)
                            {
                            }
                        }

                    }
                    else
                    {
                        throw new Exception(await response.Content.ReadAsStringAsync());
                    }
                }
            }
            return await Task.Run(() =>
            {
                return returnObject;
            });

        }

    }
}
