/*
 * Runs one configured HTTP call as a workflow action. Evaluated expression values supply the URL
 * and headers, and the URL is checked against configured allow and block lists. The request is
 * then sent, and it is retried only when it is cancelled. Subclasses choose the method, send the
 * message, decide whether to pass an auth token, and receive the parsed response through
 * SetResponseOutput. Header entries are registered during property evaluation by
 * ProcessEvaluationActionDataProperties, and ApplyHeaders later finds them by those keys, so that
 * evaluation must run before ExecuteActionAsync. A non-success status becomes an
 * HttpRequestException carrying the status and the response body.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using zenririx.SPApps.Common.ServerAPI.HttpTrigger;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerUtilities.Extensions;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPApps.Common.ServerUtilities.Serialization;
using zenririx.SPApps.Common.ServerUtilities.Utilities.Cloud;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;

namespace zenririx.SPApps.Common.ServerActions.Actions.HTTPRequest;

public abstract class HTTPRequestBaseAction : BaseAction
{
    /// <summary>
    /// Copied from the runner context in the constructor; when true, the retry count is forced to
    /// 1.
    /// </summary>
    private bool isTestExecution;
    /// <summary>
    /// Holds the composite keys registered for each header during evaluation. FilterHeaderValues
    /// matches result keys against them, so an empty list means no configured headers are sent.
    /// </summary>
    private List<string> headerPropertyKeys = new List<string>();
    /// <summary>
    /// Holds semicolon-separated patterns and is read for each instance. A missing setting becomes
    /// empty, which matches nothing.
    /// </summary>
    private string safeUrls = ConfigurationManager.AppSettings[e.qx(-1712613408)] ?? string.Empty;
    private string blockedUrls = ConfigurationManager.AppSettings[e.qx(-1712614387)] ?? string.Empty;
    protected static string HTTPAction_AuthTokenUrlParts = ConfigurationManager.AppSettings[e.qx(-1712614354)] ?? string.Empty;
    /// <summary>
    /// Read once when the type loads and parsed on every execution; an unparsable value falls back
    /// to 1.
    /// </summary>
    protected static string HTTPAction_RetryCount = ConfigurationManager.AppSettings[e.qx(-1712614323)] ?? e.qx(-1712614295);

    public HTTPRequestBaseAction(BaseActionData actionData, ExecuteActionsRunnerData runnerData)
        : base(actionData, runnerData)
    {
        SetTestExecution(runnerData.ContextData.TestExecution);
    }

    private bool IsTestExecution()
    {
        return isTestExecution;
    }

    private void SetTestExecution(bool testExecution)
    {
        isTestExecution = testExecution;
    }

    /// <summary>
    /// Returns false by default. ExecuteActionAsync also skips the token whenever any header entry
    /// exists.
    /// </summary>
    protected virtual bool ShouldPassAuthorizationToken(Uri uri) { return false; }
    /// <summary>
    /// When this is false, content-type header entries are dropped instead of added.
    /// </summary>
    protected virtual bool ApplyContentTypeHeader { get { return true; } }
    protected abstract void SetResponseOutput(object output);
    protected abstract System.Threading.Tasks.Task<HttpResponseMessage> SendRequest(HttpClient httpClient, HttpRequestMessage requestMessage, Dictionary<string, ExpressionEvaluationResult> values);
    protected abstract HttpMethod GetHttpMethod();

    /// <summary>
    /// Order matters here: the URL is validated before anything is sent, and the digest and token
    /// decision are computed once and reused for every attempt.
    /// </summary>
    protected override async Task ExecuteActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
    {
        var values = GetEvaluationResultModel(evaluationResults);
        var uri = ValidateUrl(values[e.qx(-1712613828)].EvaluationResult?.ToString());
        // Explicit headers take precedence, so the subclass hook is consulted only when no header
        // entries were evaluated.
        var shouldPassAuthorizationToken = !HasHeaderValues(values) && ShouldPassAuthorizationToken(uri);
        var requestDigest = GetRequestDigest(uri);
        int retryCount;
        // retryCount counts extra attempts: with 1, the request is sent at most twice, ten seconds
        // apart.
        if (IsTestExecution())
        {
            retryCount = 1;
        }
        else if (!int.TryParse(HTTPAction_RetryCount, out retryCount))
        {
            retryCount = 1;
        }
        await SendWithRetryAsync(uri, values, shouldPassAuthorizationToken, requestDigest, retryCount, 10000);
    }

    protected virtual HttpClient CreateHttpClient(HttpRequestMessage requestMessage,
        bool shouldPassAuthorizationToken)
    {
        // A response larger than the buffer limit fails with an exception that is not a
        // cancellation, so it is not retried.
        return new HttpClient { MaxResponseContentBufferSize = HTTPRequestConstants.MaxResponseContentBufferSize };
    }

    /// <summary>
    /// Only TaskCanceledException, which HttpClient raises on timeout, leads to another attempt.
    /// Any other exception, including the HttpRequestException for a bad status, propagates at
    /// once. Trace with maxRetryCount 2: attempts run at counts 0, 1 and 2, and the third
    /// cancellation meets the equality check and is rethrown, so three sends happen in all.
    /// </summary>
    private async Task SendWithRetryAsync(Uri url, Dictionary<string, ExpressionEvaluationResult> values, bool shouldPassAuthorizationToken, string requestDigest, int maxRetryCount, int delayInMiliseconds)
    {
        var requestMessage = new HttpRequestMessage(GetHttpMethod(), url);
        ApplyHeaders(requestMessage, values, requestDigest);
        int currentRetryCount = 0;
        HttpClient httpClient = null;
        try
        {
            do
            {
                // A fresh client is created for each attempt because subclasses may configure it
                // from the request and the token flag.
                httpClient = CreateHttpClient(requestMessage, shouldPassAuthorizationToken);
                HttpResponseMessage httpResponseMessage = null;
                try
                {
                    httpResponseMessage = await SendRequest(httpClient, requestMessage, values).ConfigureAwait(false);
                    if (httpResponseMessage == null)
                    {
                        throw new HttpRequestException(e.qx(-1712610538));
                    }

                    var responseObject = await ReadResponseAsync(httpResponseMessage, shouldPassAuthorizationToken).ConfigureAwait(false);
                    SetResponseOutput(responseObject);

                    // Leaving the loop on success skips the increment, so the while condition
                    // matters only after a cancellation.
                    break;
                }
                catch (TaskCanceledException)
                {
                    if (currentRetryCount == maxRetryCount)
                    {
                        throw;
                    }

                    httpResponseMessage?.Dispose();
                    // An HttpRequestMessage cannot be sent twice, so the retry gets a new one with
                    // the same method, URL and headers.
                    requestMessage = new HttpRequestMessage(GetHttpMethod(), url);
                    ApplyHeaders(requestMessage, values, requestDigest);
                    await Task.Delay(delayInMiliseconds);
                }
            }
            while (++currentRetryCount <= maxRetryCount);
        }
        finally
        {
            // Runs both on success and on a rethrown exception.
            httpClient?.Dispose();
        }
    }

    /// <summary>
    /// On success, the body is parsed with ReadAsAsync. If parsing fails, the raw string is
    /// returned instead, and if that read also fails, a warning is logged and null is returned. Any
    /// non-success status throws.
    /// </summary>
    private async Task<object> ReadResponseAsync(HttpResponseMessage httpResponseMessage, bool shouldPassAuthorizationToken)
    {
        object responseObject = null;
        if (httpResponseMessage == null)
        {
            throw new HttpRequestException(e.qx(-1712610538));
        }

        if (httpResponseMessage.IsSuccessStatusCode)
        {
            try
            {
                responseObject = await httpResponseMessage.Content.ReadAsAsync<object>().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                var requestUrl = httpResponseMessage.RequestMessage?.RequestUri?.AbsoluteUri;
                var errMessage = e.qx(-1712613846) + ActionData.Title + e.qx(-1712613817);
                TrackResponseException(ex, errMessage, requestUrl, shouldPassAuthorizationToken);
                try
                {
                    responseObject = await httpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
                catch (Exception readEx)
                {
                    var readErrMessage = e.qx(-1712613752) + ActionData.Title + e.qx(-1712613713);
                    TrackResponseException(readEx, readErrMessage, requestUrl, shouldPassAuthorizationToken);
                    WriteWarningToLogHistory(e.qx(-1712613646), readEx.Message);
                }
            }
        }
        else
        {
            // The body is read on a best-effort basis; a read failure leaves it empty, so the
            // status error is still thrown.
            var responseString = string.Empty;
            try
            {
                responseString = await httpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            catch (Exception)
            {
            }

            TelemetryLogger.TrackException(e.qx(-1712595743), new Dictionary<string, string>
            {
                {e.qx(-1712595678), httpResponseMessage.StatusCode.ToString()},
                {e.qx(-1712595629), httpResponseMessage.ReasonPhrase},
                {e.qx(-1712595642), responseString},
                {e.qx(-1712613541), shouldPassAuthorizationToken.ToString()},
            });

            // The numeric status code and the reason phrase are formatted into the message; for
            // example, 404 comes with its reason phrase.
            var errorMessage = string.Format(e.qx(-1712595599), (int)httpResponseMessage.StatusCode, httpResponseMessage.ReasonPhrase);

            // A non-empty body is carried as the inner exception's message, so callers can surface
            // the server's error text.
            if (!string.IsNullOrEmpty(responseString))
            {
                throw new HttpRequestException(errorMessage, new Exception(responseString));
            }

            throw new HttpRequestException(errorMessage);
        }

        return responseObject;
    }

    /// <summary>
    /// For the headers property, each HeaderModel yields one evaluation input and one registered
    /// key. The key joins the property name, a separator, the index, a second separator and the
    /// header name; for example, index 0 with header Accept ends in "0", the second separator and
    /// "Accept". Other properties get the base handling.
    /// </summary>
    protected override List<string> ProcessEvaluationActionDataProperties(BaseActionData actionData,
        System.Reflection.PropertyInfo prop, JsonPropertyAttribute propAttr)
    {
        List<string> tempList = new List<string>();
        if (propAttr.PropertyName == e.qx(-1712613858))
        {
            var headers = (List<HeaderModel>)prop.GetValue(actionData);

            // Keys and values are added in the same order, so index i of tempList stays paired
            // with the key registered for header i.
            for (var i = 0; i < headers.Count; i++)
            {
                headerPropertyKeys.Add(propAttr.PropertyName + e.qx(-1712614303) + i + e.qx(-1712599714) + headers[i].Key);
                var processedValue = PrepareValueAsString(headers[i].Value.ToString());
                tempList.Add(processedValue);
            }

            dataActionProps.AddRange(headerPropertyKeys);

            return tempList;
        }

        return base.ProcessEvaluationActionDataProperties(actionData, prop, propAttr);
    }

    private Dictionary<string, ExpressionEvaluationResult> FilterHeaderValues(Dictionary<string, ExpressionEvaluationResult> resultDictionary)
    {
        // Matching is by substring: any result key that contains a registered header key is kept.
        return resultDictionary
            .Where(r => headerPropertyKeys.Any(s => r.Key.Contains(s)))
            .ToDictionary(r => r.Key, r => r.Value);
    }

    /// <summary>
    /// Returns the text after the last occurrence of the second separator, which recovers the
    /// header name from the composite key. A header name that itself contains that separator comes
    /// back cut down to its last part.
    /// </summary>
    private static string GetHeaderKey(string fullKey) => fullKey.Substring((fullKey.LastIndexOf(e.qx(-1712599714)) + 1));

    private void ApplyHeaders(HttpRequestMessage httpRequestMessage, Dictionary<string, ExpressionEvaluationResult> values, string requestDigest)
    {
        foreach (var value in FilterHeaderValues(values))
        {
            var key = GetHeaderKey(value.Key);
            // Content-type names, matched case-insensitively under either of two spellings, bypass
            // Headers.Add. The result of TryAddWithoutValidation is ignored, so a rejected value
            // is skipped silently.
            if (string.Equals(key, e.qx(-1712599100), StringComparison.OrdinalIgnoreCase) || 
                string.Equals(key, HTTPRequestConstants.ContentTypeHeaderKey, StringComparison.OrdinalIgnoreCase))
            {
                if (ApplyContentTypeHeader)
                {
                    httpRequestMessage.Headers.TryAddWithoutValidation(HTTPRequestConstants.ContentTypeHeaderKey, value.Value.EvaluationResult?.ToString());
                }

                continue;
            }

            // Headers.Add validates its input, so a malformed header name or value throws and
            // fails the action.
            httpRequestMessage.Headers.Add(key, value.Value.EvaluationResult?.ToString());
        }

        // The digest is sent under the HTTP-trigger count header, not under
        // RequestDigestHeaderKey. An empty digest adds nothing.
        if (!string.IsNullOrEmpty(requestDigest))
        {
            httpRequestMessage.Headers.Add(HttpTriggerRequestCountProvider.TriggerCountKeyHeader, requestDigest);
        }
    }

    private bool HasHeaderValues(Dictionary<string, ExpressionEvaluationResult> values)
    {
        // Every registered key starts with the headers property name, so this is true whenever at
        // least one header entry was evaluated.
        return FilterHeaderValues(values).Keys.Any(item => item.Contains(e.qx(-1712613858)));
    }

    /// <summary>
    /// A count is computed only when an HTTP-trigger provider is present, using the target URL and
    /// the incoming request's headers. Otherwise the result is empty and no header is added.
    /// </summary>
    private string GetRequestDigest(Uri uri)
    {
        string requestDigest = string.Empty;

        if (ExecutionContext.HttpTriggerDataProvider != null)
        {
            var httpTriggerUrl = uri.ToString();
            Dictionary<string, string> httpTriggerHeaders = ExecutionContext.HttpTriggerDataProvider.RequestHeaders;
            requestDigest = HttpTriggerRequestCountProvider.GetRequestsCount(httpTriggerUrl, httpTriggerHeaders);
        }

        return requestDigest;
    }

    /// <summary>
    /// A relative or unparsable URL and a blocked URL both throw HttpRequestException before any
    /// request exists.
    /// </summary>
    private Uri ValidateUrl(string url)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            throw new HttpRequestException(e.qx(-1712614247));
        }

        if (IsBlockedUrl(uri))
        {
            throw new HttpRequestException(e.qx(-1712614212));
        }

        return uri;
    }

    /// <summary>
    /// The safe list wins: a URL that matches any safe pattern is never blocked, and any other URL
    /// is blocked only if it matches a blocked pattern. Example: with the safe setting empty and
    /// the blocked setting holding one pattern that matches the host, the URL is rejected.
    /// </summary>
    private bool IsBlockedUrl(Uri uri)
    {
        bool isSafeUrlError = false;

        if (!MatchesAnyUrl(safeUrls.Split(';'), uri))
        {
            isSafeUrlError = MatchesAnyUrl(blockedUrls.Split(';'), uri);
        }

        return isSafeUrlError;
    }

    private bool MatchesAnyUrl(string[] targetUrls, Uri uri)
    {
        // Blank entries, such as the one produced by splitting an empty setting, are skipped, so
        // an empty list matches nothing.
        if (targetUrls == null || uri == null) return false;

        string inputUrl = uri.ToString();
        string hostName = uri.Host;

        foreach (string url in targetUrls)
        {
            if (!string.IsNullOrWhiteSpace(url))
            {
                string safePattern = url.Trim();
                // Each entry is regex-escaped, has one escaped sequence rewritten, and is wrapped
                // in fixed prefix and suffix text before matching.
                string stringPattern = e.qx(-1712614146) + Regex.Escape(safePattern).Replace(e.qx(-1712614154), e.qx(-1712614161)) + e.qx(-1712614172);

                // Testing both the full URL and the bare host lets a pattern written as just a
                // host name match, ignoring case.
                if (Regex.IsMatch(inputUrl, stringPattern, RegexOptions.IgnoreCase) ||
                    Regex.IsMatch(hostName, stringPattern, RegexOptions.IgnoreCase))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Both callers pass the request URL as the third argument, despite the parameter's name.
    /// </summary>
    private void TrackResponseException(Exception ex, string message, string responseString, bool shouldPassAuthorizationToken)
    {
        TelemetryLogger.TrackException(message, new Dictionary<string, string>
        {
            {e.qx(-1712613475), responseString},
            {e.qx(-1712613493), GetHttpMethod().Method},
            {e.qx(-1712614116), ex.ToString()},
            {e.qx(-1712613541), shouldPassAuthorizationToken.ToString()},
        });
    }
}

public class HTTPRequestConstants
{
    public static TimeSpan DefaultTimeout = TimeSpan.FromSeconds(60);
    /// <summary>
    /// CreateHttpClient applies this limit of 1,000,000 bytes to buffered response bodies; the
    /// request limit below is ten times larger.
    /// </summary>
    public static long MaxResponseContentBufferSize = 1_000_000;
    public static long MaxRequestContentBufferSize = 10_000_000;
    public static string AllowedUriScheme = Uri.UriSchemeHttps;
    public static string RequestDigestHeaderKey = e.qx(-1712614141);
    public static string ContentTypeHeaderKey = e.qx(-1712608305);

    public HTTPRequestConstants() { }


    public static TimeSpan DefaultFilesTimeout = TimeSpan.FromSeconds(180);
    /// <summary>
    /// 20 * 1024 * 1024 is 20,971,520 bytes per file. The total limit of 400 * 1024 * 1024 is
    /// 419,430,400 bytes, which is room for twenty files of maximum size.
    /// </summary>
    public static long MaxFileSizeBytes = 20 * 1024 * 1024;
    public static long MaxTotalSizeBytes = 400 * 1024 * 1024;
    public static int MaxFileCount = 20;
    /// <summary>
    /// Uses a case-insensitive comparer, so extensions match regardless of letter case.
    /// </summary>
    public static readonly HashSet<string> AllowedExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { e.qx(-1712599435), e.qx(-1712599431), e.qx(-1712599414), e.qx(-1712599507), e.qx(-1712599464), e.qx(-1712606908), e.qx(-1712609465), e.qx(-1712609966), e.qx(-1712606219), e.qx(-1712607183), e.qx(-1712614091), e.qx(-1712614112), e.qx(-1712614049), e.qx(-1712614070), e.qx(-1712614079), e.qx(-1712614020) };
}
