/*
 * Creates SharePoint migration copy jobs and polls them until they finish, fail or time out.
 * CreateJobAsync posts a serialized request to the v1 jobs endpoint under the site's web URL and
 * returns the job descriptors parsed from the reply. Each descriptor can then go to
 * CheckJobStatusAsync, which keeps posting to the v2 endpoint and reads the job state and log
 * entries. Every request passes through Post, which retries transient network errors, and
 * SendPostRequestAsync, which builds the HTTP request. Response bodies pass through
 * GetHttpErrorResponseMessage, which turns empty or non-success replies into HttpRequestException,
 * and one constructor-supplied cancellation token governs all waits and sends.
 */
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon.CopyJob;
using zenririx.SPApps.Common.ServerAPI;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPApps.Common.ServerUtilities.Serialization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Common
{
    public partial class CopyJobManager
    {
        /// <summary>
        /// Supplies the WebUrl and ClientContext that SendPostRequestAsync uses to create the
        /// client for each request.
        /// </summary>
        private readonly ExecutionContext copyContext;
        /// <summary>
        /// Target for job creation only; progress polling uses the v2 endpoint below.
        /// </summary>
        private readonly Uri endpointUri;
        private readonly Uri endpointUriV2;

        /// <summary>
        /// Checked at the top of each poll, in Post's retry filter, and passed to every Task.Delay
        /// and send, so cancelling stops polling, retries and in-flight requests alike.
        /// </summary>
        private readonly CancellationToken cancellationToken;

        public CopyJobManager(ExecutionContext executionContext, CancellationToken cancellationToken = default(CancellationToken))
        {
            this.copyContext = executionContext;
            this.cancellationToken = cancellationToken;

            string url = UrlUtility.CombineUrl(executionContext.WebUrl, "_api/o365machine/migration/jobs");
            this.endpointUri = new Uri(url);

            string urlV2 = UrlUtility.CombineUrl(executionContext.WebUrl, "_api/o365machine/migration/v2/jobs");
            this.endpointUriV2 = new Uri(urlV2);
        }

        /// <summary>
        /// With doubling per poll, the waits run 1, 2, 4, 8, then 10 seconds for every later poll.
        /// </summary>
        private static readonly TimeSpan PollInitialDelay = TimeSpan.FromSeconds(1);
        private static readonly TimeSpan PollMaxDelay = TimeSpan.FromSeconds(10);
        /// <summary>
        /// How long the job may stay in the None state with no new log entry before polling gives
        /// up.
        /// </summary>
        private static readonly TimeSpan NoProgressTimeout = TimeSpan.FromMinutes(10);

        public async Task<List<CopyMigrationInfoExtended>> CreateJobAsync(CopyJobRequest requestBody)
        {
            var content = requestBody.SerializeRequest();
            // Uses Post's default retry settings, so only name-resolution and connect failures are
            // retried here; dropped connections, timeouts and cancellations surface at once.
            using(var response = await this.Post(endpointUri, content).ConfigureAwait(continueOnCapturedContext: false))
                return await HandleJobCreationResponseAsync(response).ConfigureAwait(continueOnCapturedContext: false);
        }



        /// <summary>
        /// Polls until the job yields a success log entry, reports a failure, stalls or exceeds
        /// timeout; every outcome other than success is an exception. Each poll retries transient
        /// errors up to 5 attempts, waiting 10 seconds between them.
        /// </summary>
        public async Task<CopyJobFinishedObjectInfo> CheckJobStatusAsync(CopyMigrationInfoExtended jobCopyMigrationInfo, TimeSpan timeout)
        {
            var progressRequest = new CopyJobProgressRequest { copyJobInfo = jobCopyMigrationInfo };
            var progressRequestBody = progressRequest.SerializeRequest();

            // Holds every log string already handled, so entries repeated on later polls are
            // skipped and hadNewLogEntry reflects only entries new to this poll.
            var logHashes = new HashSet<string>();
            // Only the first success and first error entry are kept, because of the ??=
            // assignments below.
            string successNativeData = null;
            string errorNativeMessage = null;
            // Sticky flag: once any end message reports UnrecoverableFailed, later success entries
            // can no longer produce a result.
            bool seenWorkItemFailure = false;
            bool seenSourceFailure = false;

            var watch = Stopwatch.StartNew();
            // Null means the no-progress clock is not running; it starts on the first None-state
            // poll and is cleared again by Queued or Processing.
            Stopwatch noProgressWatch = null;

            var delay = PollInitialDelay;
            while (true)
            {
                this.cancellationToken.ThrowIfCancellationRequested();
                using (var response = await this.Post(this.endpointUriV2, progressRequestBody, applyRetryPolicy: true, maxRetries: 5, requestTimeoutMs: 10_000).ConfigureAwait(continueOnCapturedContext: false))
                {
                    var progressResponse = await HandleJobProgressResponseAsync(response).ConfigureAwait(continueOnCapturedContext: false);

                    // --- Log pump (de-dupe by exact string) ---
                    var progressResponseLogsList = progressResponse.Logs ?? new List<string>();
                    bool hadNewLogEntry = false;

                    foreach (var logEntry in progressResponseLogsList)
                    {
                        if (!logHashes.Add(logEntry))
                        {
                            continue; // already processed
                        }

                        hadNewLogEntry = true;

                        // Empty or malformed entries parse to null, so messageType is null and the
                        // entry matches no case but still counts as new.
                        var jsonLogEntry = TryParseV2LogEntry(logEntry);
                        var messageType = ((string)jsonLogEntry?["__type"]);

                        switch (messageType)
                        {
                            case "PerformSuccessMessage:#ObjectInfra.Interface":
                                successNativeData ??= logEntry;
                                break;

                            case "ObjectEndMessage:#ObjectInfra.Interface":
                                // Only reached when __type matched, so jsonLogEntry is not null
                                // here; a missing outcome compares as not equal and leaves the
                                // flag unchanged.
                                seenWorkItemFailure |= String.Equals((string)jsonLogEntry["outcome"], "UnrecoverableFailed", StringComparison.OrdinalIgnoreCase);
                                break;

                            case "PerformFailureMessage:#ObjectInfra.Interface":
                            case "ObjectFailureMessage:#ObjectInfra.Interface":
                                errorNativeMessage ??= logEntry;
                                break;

                            case "ObjectStateTraceMessage:#ObjectInfra.Interface":
                                seenSourceFailure = true;
                                break;
                        }
                    }

                    // --- Job state handling ---
                    switch (progressResponse.JobState)
                    {
                        case MigrationJobState.None:
                            // None with no log entry ever received throws straight away instead of
                            // polling again.
                            if (logHashes.Count == 0)
                                throw new Exception("Waiting for V2 job to start...");

                            // These checks run in order. A success result with no failed work item
                            // wins over a recorded error message, and an error message wins over the
                            // bare source-failure flag.
                            if (successNativeData != null && !seenWorkItemFailure)
                                return new CopyJobFinishedObjectInfo(successNativeData);

                            if (errorNativeMessage != null)
                                throw new Exception(new CopyJobErrorObjectInfo(errorNativeMessage).Message);

                            if (seenSourceFailure)
                                throw new Exception("An error for the copied object has been detected.Unable to retrieve detailed error message.");

                            // A poll that brought new entries restarts the clock; otherwise it
                            // keeps running, and once more than 10 minutes pass with no new entry
                            // the next None poll throws.
                            if (hadNewLogEntry || noProgressWatch == null)
                                noProgressWatch = Stopwatch.StartNew();
                            else if (noProgressWatch.Elapsed > NoProgressTimeout)
                                throw new Exception("Waiting for V2 timeout.");
                            break;

                        case MigrationJobState.Queued:
                        case MigrationJobState.Processing:
                            // Leaving the clock null means a later return to None starts a fresh
                            // 10-minute window.
                            noProgressWatch = null;
                            break;

                        default:
                            // Any state other than None, Queued or Processing ends polling with an
                            // exception.
                            throw new Exception("Unexpected V2 job state found");
                    }

                    // Outer timeout via wall clock (use job start)
                    if (watch.Elapsed > timeout)
                        throw new TimeoutException($"The job did not complete. Timeout {timeout.TotalMinutes} minutes.");
                } // dispose raw HttpResponseMessage

                // The wait is cancellable, so cancellation during the backoff surfaces as an
                // exception from Task.Delay.
                await Task.Delay(delay, this.cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                delay = TimeSpan.FromTicks(Math.Min(delay.Ticks * 2, PollMaxDelay.Ticks)); // 1s -> 2s -> 4s ...
            }
        }

        /// <summary>
        /// Returns null rather than throwing for empty or unparsable text, so one bad log entry
        /// cannot stop the polling loop.
        /// </summary>
        private static JObject TryParseV2LogEntry(string logData)
        {
            if (String.IsNullOrEmpty(logData))
                return null;

            try
            {
                return JObject.Parse(logData);
            }
            catch (JsonReaderException)
            {
                return null;
            }
        }

        /// <summary>
        /// Despite its name, requestTimeoutMs is only the pause between attempts here, not a
        /// request timeout. With maxRetries 5 there are at most 5 sends and 4 pauses; an error on
        /// the fifth attempt, a non-transient error, or a cancelled token makes the filter false
        /// and the exception propagates unchanged.
        /// </summary>
        private async Task<HttpResponseMessage> Post(Uri uri, string requestBody, bool applyRetryPolicy = false, int maxRetries = 5, int requestTimeoutMs = 10_000)
        {
            int attempt = 0;
            while (true)
            {
                attempt++;
                try
                {
                    return await this.SendPostRequestAsync(uri, requestBody, this.cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                }
                catch (Exception ex) when (attempt < maxRetries && IsTransientError(ex, applyRetryPolicy) && !this.cancellationToken.IsCancellationRequested)
                {
                }

                // Reached only after the catch filter swallowed a transient error.
                await Task.Delay(requestTimeoutMs, this.cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        /// <summary>
        /// Treats name-resolution and connect failures as transient always; connection-loss
        /// statuses and task cancellations count only when retryOnConnectionLoss is set.
        /// </summary>
        private static bool IsTransientError(Exception exception, bool retryOnConnectionLoss)
        {
            // Checked only on the outer exception; a TaskCanceledException nested as an inner
            // exception is not recognised.
            if (exception is TaskCanceledException)
            {
                return retryOnConnectionLoss;
            }

            // Walks the inner-exception chain and decides on the first WebException found, since
            // every branch of the switch returns.
            for (var current = exception; current != null; current = current.InnerException)
            {
                if (current is WebException webException)
                {
                    switch (webException.Status)
                    {
                        case WebExceptionStatus.NameResolutionFailure:
                        case WebExceptionStatus.ConnectFailure:
                            return true;
                        case WebExceptionStatus.ReceiveFailure:
                        case WebExceptionStatus.SendFailure:
                        case WebExceptionStatus.ConnectionClosed:
                        case WebExceptionStatus.KeepAliveFailure:
                        case WebExceptionStatus.Timeout:
                            return retryOnConnectionLoss;
                        default:
                            return false;
                    }
                }
            }

            return false;
        }

        private async Task<HttpResponseMessage> SendPostRequestAsync(Uri uri, string requestBody, CancellationToken token)
        {
            // The request message and the client are disposed once SendAsync returns, while the
            // response itself goes back to the caller, who disposes it.
            using (var jsonRequest = new HttpRequestMessage())
            {
                jsonRequest.RequestUri = uri;
                jsonRequest.Method = HttpMethod.Post;
                jsonRequest.Properties[msc_timeout] = TimeSpan.FromSeconds(900);
                jsonRequest.Headers.Add(__RequestVerificationHeader, __RequestVerificationValue);
                jsonRequest.Headers.Add(HeaderContentType, ContentApplicationJson);

                byte[] contentInBytes = Encoding.UTF8.GetBytes(requestBody);
                jsonRequest.Content = new ByteArrayContent(contentInBytes);

                // Whatever values were added under HeaderContentType are joined with the delimiter
                // constant and applied as the body's media type.
                if (jsonRequest.Headers.TryGetValues(HeaderContentType, out var typeValues))
                {
                    string typeHeaderValue = String.Join(ContentApplicationJsonODataVerbose_Delimiter, typeValues);
                    jsonRequest.Content.Headers.ContentType = new MediaTypeHeaderValue(typeHeaderValue);
                }

                using (var clientRequest = zenririx.Common.SPAccessProvider.Http.SPHttpClientProvider.CreateSharePointAPIRequestClient(jsonRequest, copyContext.WebUrl, copyContext.ClientContext))
                {
                    // Responses whose content exceeds this many bytes make the send fail instead
                    // of being buffered.
                    clientRequest.MaxResponseContentBufferSize = 1_000_000;

                    var result = await clientRequest.SendAsync(jsonRequest, token);
                    return result;
                }
            }
        }

        /// <summary>
        /// Only HttpRequestException from reading the body is wrapped; errors thrown while parsing
        /// the text in CopyJobResponse pass through as they are.
        /// </summary>
        private async Task<List<CopyMigrationInfoExtended>> HandleJobCreationResponseAsync(HttpResponseMessage httpResponseMessage)
        {
            var resultArray = new List<CopyMigrationInfoExtended>();
            try
            {
                var responseText = await GetHttpErrorResponseMessage(httpResponseMessage).ConfigureAwait(continueOnCapturedContext: false);
                resultArray = new CopyJobResponse(responseText).value;
            }
            #region catch
            catch (HttpRequestException ex)
            {
                throw new Exception("Error is Job creation request", ex);
            }
            #endregion

            return resultArray;
        }

        /// <summary>
        /// Wraps body-read and HTTP-status failures in a plain Exception, keeping the original as
        /// its inner exception for CheckJobStatusAsync's caller.
        /// </summary>
        private async Task<CopyJobProgressResponse> HandleJobProgressResponseAsync(HttpResponseMessage httpResponseMessage)
        {
            try
            {
                var result = await GetHttpErrorResponseMessage(httpResponseMessage).ConfigureAwait(continueOnCapturedContext: false);
                return new CopyJobProgressResponse(result);
            }
            #region catch
            catch (HttpRequestException ex)
            {
                throw new Exception("Error is Job progress request", ex);
            }
            #endregion
        }

        /// <summary>
        /// Returns the body only when it is non-empty and the status is successful. For example, a
        /// 404 whose reason phrase is Not Found is logged to telemetry and thrown with a message
        /// ending in (HTTP 404(Not Found)), with the body kept as the inner exception's message.
        /// </summary>
        private static async Task<string> GetHttpErrorResponseMessage(HttpResponseMessage httpResponseMessage)
        {
            var httpClientResponseMessage = "";
            // Redundant check for NULL response, no harm in keeping it
            if (httpResponseMessage == null) { throw new HttpRequestException("Failed to receive HttpClient response"); }

            try
            {
                // Any failure while reading the content is swallowed, leaving the empty string so
                // that the check below reports it.
                httpClientResponseMessage = await httpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
            }
            catch { }
            // An empty body is an error even when the status code signals success.
            if (String.IsNullOrEmpty(httpClientResponseMessage)) { throw new HttpRequestException(ResponseContentErrorMessage); }

            if (httpResponseMessage.IsSuccessStatusCode)
            {
                return httpClientResponseMessage;
            }

            var httpErrorCode = (int)httpResponseMessage.StatusCode;
            var httpErrorReasonPhase = $"({httpResponseMessage.ReasonPhrase})";
            TelemetryLogger.TrackException(ResponseErrorMessage, new Dictionary<string, string>
            {
                { nameof(httpErrorCode), httpResponseMessage.StatusCode.ToString() },
                { nameof(httpErrorReasonPhase), httpResponseMessage.ReasonPhrase },
                { nameof(httpClientResponseMessage), httpClientResponseMessage }
            });
            var exceptionMessage = $"{ResponseContentErrorMessage} (HTTP {httpErrorCode}{httpErrorReasonPhase})";
            if (!String.IsNullOrEmpty(httpClientResponseMessage)) { throw new HttpRequestException(exceptionMessage, new Exception(httpClientResponseMessage)); }
            else { throw new HttpRequestException(exceptionMessage); }
        }
    }
}
