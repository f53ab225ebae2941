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
            var diff = retryAfter.Date.Value - DateTimeOffset.UtcNow;
            return diff > TimeSpan.Zero ? diff : TimeSpan.Zero;
        }

        return null;
    }

    private static TimeSpan Min(TimeSpan a, TimeSpan b)
    {
        return a < b ? a : b;
    }

    private static void TrackRetry(string ns, int attempt, string site, TimeSpan delay)
    {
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
