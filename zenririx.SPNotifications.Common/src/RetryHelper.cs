/*
 * Sends SharePoint REST requests with bounded retries. SendWithRetryAsync builds a fresh request
 * for each attempt and sends it through a client created for the site and context. It then decides
 * from the status code or the thrown exception whether to wait and try again. The helpers classify
 * status codes and exceptions, read the server's Retry-After header and cap the wait, and every
 * retry is logged before its wait together with the running total of delay.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using zenririx.Common.SPAccessProvider.Http;

/// <summary>
/// Handles responses from Third-Party APIs.
/// </summary>
internal static class RetryHelper
{
    private static bool IsRetryableStatusCode(HttpStatusCode statusCode)
    {
        // 503, 429, 408
        return (HttpStatusCode)429 == statusCode || HttpStatusCode.ServiceUnavailable == statusCode || HttpStatusCode.RequestTimeout == statusCode;
    }

    private static bool IsTransientException(Exception ex)
    {
        Exception current = ex;
        // Walks the inner-exception chain, so an HttpRequestException wrapped in another exception
        // still counts as transient; TaskCanceledException also covers an HttpClient timeout.
        while (current != null)
        {
            if (current is HttpRequestException || current is TaskCanceledException || current is TimeoutException)
                return true;
            current = current.InnerException;
        }

        return false;
    }

    private static TimeSpan? GetRetryAfter(HttpResponseMessage response)
    {
        var retryAfter = response.Headers.RetryAfter;
        if (retryAfter == null)
            return null;

        if (retryAfter.Delta.HasValue)
            return retryAfter.Delta.Value;

        if (retryAfter.Date.HasValue)
        {
            // An absolute Retry-After date becomes the time left until that date, and a date
            // already past gives zero, which retries at once.
            var diff = retryAfter.Date.Value - DateTimeOffset.UtcNow;
            return diff > TimeSpan.Zero ? diff : TimeSpan.Zero;
        }

        return null;
    }

    private static TimeSpan Min(TimeSpan a, TimeSpan b)
    {
        return a < b ? a : b;
    }

    /// <summary>
    /// Sends a SharePoint REST request built by the factory (a new message per attempt), up to 4
    /// attempts: a transient failure or a 429/503/408 answer waits (Retry-After, else 2, 4, 8 s, at
    /// most 30 s) and tries again; the last answer is returned as it is.
    /// </summary>
    internal static async Task<HttpResponseMessage> SendWithRetryAsync(Func<HttpRequestMessage> requestFactory, string siteUrl, ClientContext clientContext, string operation)
    {
        TimeSpan delayTotal = TimeSpan.Zero;
        for (int attempt = 1; ; attempt++)
        {
            HttpResponseMessage response = null;
            TimeSpan delay;
            try
            {
                // A new message is needed for each attempt because an HttpRequestMessage cannot be
                // sent twice.
                var request = requestFactory();
                request.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                using (var client = SPHttpClientProvider.CreateSharePointAPIRequestClient(request, siteUrl, clientContext))
                {
                    response = await client.SendAsync(request).ConfigureAwait(false);
                }
                // On the fourth attempt any answer is returned, even a 429.
                if (attempt >= 4 || !IsRetryableStatusCode(response.StatusCode))
                {
                    return response;
                }
                // With no Retry-After, attempt 1 waits 2^1 = 2 s, attempt 2 waits 4 s and attempt
                // 3 waits 8 s; a Retry-After of 120 s is later cut to 30 s.
                delay = GetRetryAfter(response) ?? TimeSpan.FromSeconds(Math.Pow(2, attempt));
                // Only a response that is about to be retried is disposed here; the response that
                // is returned belongs to the caller.
                response.Dispose();
            }
            catch (Exception ex) when (attempt < 4 && IsTransientException(ex))
            {
                delay = TimeSpan.FromSeconds(Math.Pow(2, attempt));
            }
            delay = Min(delay, TimeSpan.FromSeconds(30));
            delayTotal += delay;
            TrackRetry(operation, attempt, siteUrl, delayTotal);
            await Task.Delay(delay).ConfigureAwait(false);
        }
    }

    private static void TrackRetry(string ns, int attempt, string site, TimeSpan delay)
    {
        // The attempt is written as ":2/4", and DelayTotalSec is the total wait so far, so waits
        // of 2 s and 4 s give "6".
        TelemetryLogger.TrackEvent("ZENTANIXRetry", new TelemetryInfo
        {
            Properties = new Dictionary<string, string>
            {
                { "tenantId", ns },
                { "attempt", string.Format(CultureInfo.InvariantCulture, ":{0}/{1}", attempt, 4) },
                { "site", site },
                { "DelayTotalSec", delay.TotalSeconds.ToString("0.##", CultureInfo.InvariantCulture) }
            }
        });
    }
}
