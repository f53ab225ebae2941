/*
 * Polls a copy job's progress through a gateway worker endpoint until the job reports a finished,
 * failed or invalid outcome. The constructor builds two endpoint URIs from the execution context's
 * web URL. Each poll serializes the job info, posts it with a retrying wrapper that waits with
 * doubling delays, and parses the body into a job state plus log lines. Log lines from every poll
 * are collected in one caller-supplied list, so completion is decided from the logs gathered so
 * far. Failed or empty responses are logged to telemetry and surface as exceptions.
 */
using zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon.CopyJob;
using zenririx.SPApps.Common.ServerAPI.App_Instance;
using zenririx.SPApps.Common.ServerAPI.TransferToolAPI.CopyUtility;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerExpressions.Helpers;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Common
{

    public partial class CopyJobManager
    {
        /// <summary>
        /// Supplies the web URL and client context used to build every HTTP client in this class.
        /// </summary>
        readonly ExecutionContext _executionContext;

        /// <summary>
        /// Endpoint for the create-jobs service path, resolved against the site's web URL.
        /// </summary>
        readonly Uri _gatewayServicesUri;
        readonly Uri _gatewayWorkerServicesUri;

        public CopyJobManager(ExecutionContext executionContext)
        {
            _executionContext = executionContext;
            // The configured service path is combined with the site URL, so both endpoints live
            // under the same site; construction throws if the combined string is not a valid
            // absolute URI.
            string gatewayServiceUrl = UrlUtility.CombineUrl(executionContext.WebUrl, ServicesConfiguration.GATEWAY_IPSERVICES_CREATEJOBS);
            _gatewayServicesUri = new Uri(gatewayServiceUrl);
            string gatewayWorkerServicesUrl = UrlUtility.CombineUrl(executionContext.WebUrl, ServicesConfiguration.GATEWAY_IPWORKERSERVICES_CHECKJOBSTATE);
            _gatewayWorkerServicesUri = new Uri(gatewayWorkerServicesUrl);
        }

        /// <summary>
        /// Checks the job status until the job has finished.
        /// </summary>
        /// <param name="jobCopyMigrationInfo">The job migration information.</param>
        /// <param name="joblogs">List of job logs.</param>
        /// <returns>A task with finished object information.</returns>
        public async Task<CopyJobFinishedObjectInfo> CheckJobStatusAsync(CopyMigrationInfoExtended jobCopyMigrationInfo, List<string> joblogs)
        {
            CopyJobFinishedObjectInfo finishedObjectInfo = null;
            // Each poll sends the same serialized job info, so the request body is built once per
            // call.
            string jobCopyProgressJson = new CopyJobProgressRequest() { copyJobInfo = jobCopyMigrationInfo }.SerializeRequest();

            // Allows up to 5 attempts, with the first retry delay at 10000 ms doubling after each
            // retried failure.
            using (var requestResult = await OpenHttpPost(_gatewayWorkerServicesUri, jobCopyProgressJson, 5, 10000))
            {
                var result = await ParseCopyJobProgressResponseAsync(requestResult);
                // joblogs must not be null, because this AddRange runs before any null check; the
                // list keeps growing across the recursive polls below.
                joblogs.AddRange(result.Logs);

                switch (result.JobState)
                {
                    // A None state is read as ended, and the gathered logs decide whether it ended
                    // in success, invalid data or is still pending.
                    case Microsoft.SharePoint.Client.MigrationJobState.None:
                        if (joblogs != null && joblogs.Count > 0)
                        {
                            var validLogs = joblogs.Where(log => log.Contains("Finished processing copy job")).ToList();
                            var invalidLogs = joblogs.Where(log => log.Contains("<InvalidData:")).ToList();
                            // Success needs both a finishing log and a pre-inventory start log; a
                            // finishing log without the start log does not count as done.
                            var startedProcessingPreInventory = joblogs.Where(log => log.Contains("Started processing pre-inventory: ")).ToList().Any();

                            if (validLogs != null && validLogs.Count > 0 && startedProcessingPreInventory)
                            {
                                // The first finishing log in the accumulated list is the one
                                // parsed into the result.
                                finishedObjectInfo = new CopyJobFinishedObjectInfo(validLogs[0]);
                            }
                            else if (invalidLogs != null && invalidLogs.Count > 0)
                            {
                                // Invalid-data logs only raise an error when no accepted finishing
                                // log exists, and only the first one becomes the message.
                                throw new Exception(new CopyJobErrorObjectInfo(invalidLogs[0]).Message);
                            }
                            else
                            {
                                // Neither outcome is visible yet, so the job is polled again with
                                // the same growing log list.
                                finishedObjectInfo = await CheckJobStatusAsync(jobCopyMigrationInfo, joblogs);
                            }
                        }
                        else
                        {
                            throw new Exception("No logs found.");
                        }
                        break;
                    // Queued and Processing both mean the job is still running, so polling
                    // continues by recursion until another state comes back.
                    case Microsoft.SharePoint.Client.MigrationJobState.Queued:
                    case Microsoft.SharePoint.Client.MigrationJobState.Processing:
                        finishedObjectInfo = await CheckJobStatusAsync(jobCopyMigrationInfo, joblogs);
                        break;
                    // Every other state, including failure states, ends polling with an exception.
                    default:
                        throw new Exception("Job process failed.");
                }

                return finishedObjectInfo;
            }
        }

        #region Private Methods

        /// <summary>
        /// Sends a single POST with JSON headers and a body, with no retry; the retrying overload
        /// below wraps it.
        /// </summary>
        async Task<HttpResponseMessage> OpenHttpPost(Uri uri, string requestBody)
        {

            using (var request = new HttpRequestMessage())
            {
                request.RequestUri = uri;
                request.Method = HttpMethod.Post;
                // Attaches a 900-second timeout value to the request under the property name taken
                // from Resources.
                request.Properties[Resources.HttpRequestMessageProperty_RequestTimeoutFieldName] = TimeSpan.FromSeconds(900);

                request.Headers.Add("accept", "application/json; charset=UTF-8");
                request.Headers.Add("odata-version", "4.0");

                // The body is sent as UTF-8 bytes, so the Content-Type set below declares UTF-8 to
                // match.
                var jsonPayload = Encoding.UTF8.GetBytes(requestBody);
                request.Content = new ByteArrayContent(jsonPayload);

                IEnumerable<string> contentType = null;
                // The Content-Type is set to a JSON media type once the odata-version header
                // has been added.
                if (request.Headers.TryGetValues("odata-version", out contentType))
                {
                    string contentTypeValue = String.Join(";", contentType);
                    request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json") { CharSet = "UTF-8" };
                }

                // The client comes from the SharePoint client provider using the same request, web
                // URL and client context, so requests go out in the execution context's site.
                using (var client = zenririx.Common.SPAccessProvider.Http.SPHttpClientProvider.CreateSharePointAPIRequestClient(request, _executionContext.WebUrl, _executionContext.ClientContext))
                {
                    // Caps the buffered response body at 1,000,000 bytes; a larger body makes the
                    // send fail.
                    client.MaxResponseContentBufferSize = 1000000L;
                    return await client.SendAsync(request);
                }
            }
        }

        /// <summary>
        /// Retries on HTTP 429, 503, name-resolution failures and connect failures; any other
        /// exception is rethrown at once.
        /// </summary>
        async Task<HttpResponseMessage> OpenHttpPost(Uri uri, string body, int maxTryCount, int requestTimeout)
        {

            int tryCount = 0;
            // Delay in milliseconds before the next try; with 5 tries and 10000 ms the waits are
            // 10, 20, 40, 80 and 160 seconds before the final exception.
            var retryRate = requestTimeout;

            while (tryCount < maxTryCount)
            {
                try
                {
                    var response = await OpenHttpPost(uri, body);

                    // Throttling (429) and Service Unavailable (503) are retried after a delay;
                    // any other status, including errors, is returned for the caller to check.
                    if ((int)response.StatusCode == 429 ||
                        response.StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        var information = new Dictionary<string, string>() { { "StatusCode", response.StatusCode.ToString() }, { "TryCount", tryCount.ToString() } };
                        TelemetryLogger.TrackException("The service has retried.", information);

                        await Task.Delay(retryRate);
                        tryCount++;
                        retryRate *= 2;
                        continue;
                    }

                    return response;
                }
                catch (WebException ex)
                {
                    // Only transient network states are retried; the break leaves the switch and
                    // the while loop tries again.
                    switch (ex.Status)
                    {
                        case WebExceptionStatus.NameResolutionFailure:
                        case WebExceptionStatus.ConnectFailure:
                            {
                                var information = new Dictionary<string, string>() { { "Status", ex.Message }, { "TryCount", tryCount.ToString() } };
                                TelemetryLogger.TrackException(ex, information);

                                await Task.Delay(retryRate);
                                tryCount++;
                                retryRate *= 2;
                                break;
                            }
                        default:
                            {
                                // A bare throw keeps the original stack trace for non-transient
                                // failures.
                                throw;
                            }
                    }
                }
                catch (HttpRequestException ex)
                {
                    // HttpClient wraps socket failures in HttpRequestException, so the inner
                    // WebException status decides whether to retry.
                    var webEx = ex.InnerException as WebException;
                
                    if (webEx != null)
                    {
                        switch (webEx.Status)
                        {
                            case WebExceptionStatus.NameResolutionFailure:
                            case WebExceptionStatus.ConnectFailure:
                                {
                                    var information = new Dictionary<string, string>() { { "Status", ex.Message }, { "InnerStatus", webEx.Message }, { "TryCount", tryCount.ToString() } };
                                    TelemetryLogger.TrackException(ex, information);
                
                                    await Task.Delay(retryRate);
                                    tryCount++;
                                    retryRate *= 2;
                                    break;
                                }
                            default:
                                {
                                    throw;
                                }
                        }
                    }
                    else
                    {
                        // An HttpRequestException without an inner WebException is not treated as
                        // transient.
                        throw;
                    }
                }

            }

            // Reached only after every try hit a retried status or failure.
            throw new Exception(string.Format("No response found after {0} tries.", maxTryCount));

        }

        /// <summary>
        /// Turns a create-jobs response into its list of job infos, re-wrapping HTTP failures in a
        /// general exception that carries the service-issue message.
        /// </summary>
        async Task<List<CopyMigrationInfoExtended>> ParseCopyJobCreationResponseAsync(HttpResponseMessage responseMessage)
        {
            try
            {
                var result = new CopyJobResponse(await ReadRequestResult(responseMessage));

                return result.value;
            }
            catch (HttpRequestException ex)
            {
                // The original HttpRequestException is kept as the inner exception, so status and
                // body details stay available.
                throw new Exception(Resources.Exception_SharePointOnlineMigrationEngineServicesIssue, ex);
            }
        }

        async Task<CopyJobProgressResponse> ParseCopyJobProgressResponseAsync(HttpResponseMessage responseMessage)
        {
            try
            {
                var result = new CopyJobProgressResponse(await ReadRequestResult(responseMessage));

                return result;
            }
            catch (HttpRequestException ex)
            {
                throw new Exception(Resources.Exception_SharePointOnlineMigrationEngineServicesIssue, ex);
            }
        }

        /// <summary>
        /// Returns the body of a successful response and throws HttpRequestException on a missing
        /// response, an empty body or an unsuccessful status.
        /// </summary>
        static async Task<string> ReadRequestResult(HttpResponseMessage responseMessage)
        {
            string responseString = string.Empty;

            if (responseMessage == null)
            {
                throw new HttpRequestException(Resources.Exception_NoResponseFromSharePointOnlineMigrationEngine);
            }

            try
            {
                // A read failure leaves responseString empty, so it is reported as the no-data
                // case below.
                responseString = await responseMessage.Content.ReadAsStringAsync();
            }
            catch
            {
            }

            // An empty body is rejected even when the status is successful.
            if (string.IsNullOrEmpty(responseString))
            {
                throw new HttpRequestException(Resources.Exception_NoDataInResponseFromSharePointOnlineMigrationEngine);
            }

            if (responseMessage.IsSuccessStatusCode)
            {
                return responseString;
            }
            else
            {
                // If the request was not successful:
                var information = new Dictionary<string, string>() { { "StatusCode", responseMessage.StatusCode.ToString() }, { "ReasonPhrase", responseMessage.ReasonPhrase }, { "Content", responseString } };
                // Failed responses are logged with status, reason phrase and full body before
                // throwing.
                TelemetryLogger.TrackException("SharePoint Online Migration Engine Response Error", information);

                // The message template gets the numeric status code and the reason phrase, for
                // example 500 and Internal Server Error.
                var exceptionString = string.Format(Resources.Exception_UnexpectedResponseFromSharePointOnlineMigrationEngine, (int)responseMessage.StatusCode, responseMessage.ReasonPhrase);

                if (!string.IsNullOrEmpty(responseString))
                {
                    // The response body travels as the message of the inner exception.
                    throw new HttpRequestException(exceptionString, new Exception(responseString));
                }
                else
                {
                    throw new HttpRequestException(exceptionString);
                }
            }
        }

        #endregion

    }
}
