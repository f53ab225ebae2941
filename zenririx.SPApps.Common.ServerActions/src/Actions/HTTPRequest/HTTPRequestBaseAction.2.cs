/*
 * Runs one configured HTTP call as a workflow action. ExecuteActionAsync evaluates the action's
 * expressions, checks the Url against the https scheme and the domain filter lists, and picks the
 * attempt count before handing off to the retry loop. Subclasses supply the verb, the actual send
 * and where the output goes. The base class owns client creation, throttling and connectivity
 * retries, and turning a response into an object, which passes through HttpResponseNormalizer
 * before SetResponseOutput receives it. Header properties are flattened into indexed names during
 * evaluation so their values are evaluated like other action data.
 */
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using zenririx.Common.ServiceData.Data.Request;
using zenririx.SPApps.Common.ServerAPI.HttpTrigger;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.HTTPRequest
{
	public abstract class HTTPRequestBaseAction : BaseAction
	{
		/// <summary>
		/// Collects flattened header names such as Headers.0.Accept for the life of the action
		/// instance, and is appended to dataActionProps when a Headers property is processed.
		/// </summary>
		private List<string> _dataActionHeaderProps = new List<string>();
		/// <summary>
		/// Read once from app settings when the type is first used; a missing retry setting falls
		/// back to "1", and a non-numeric value becomes 1 in ExecuteActionAsync.
		/// </summary>
		protected static string? HTTPAction_AuthTokenUrlParts = System.Configuration.ConfigurationManager.AppSettings["httpaction-authtoken-url-parts"] ?? string.Empty;
		protected static string? HTTPAction_RetryCount = System.Configuration.ConfigurationManager.AppSettings["httpaction-retry-count"] ?? "1";

		#region Action Overrides

		/// <summary>
		/// Semicolon-separated wildcard patterns; a URL matching any allowed pattern is never
		/// blocked. An empty setting splits to one blank entry, which IsMatch skips, so nothing is
		/// blocked.
		/// </summary>
		string _allowedDomains = ConfigurationManager.AppSettings["httpaction-domain-filter"] ?? string.Empty;
		string _blockDomains = ConfigurationManager.AppSettings["httpaction-block-domain"] ?? string.Empty;
		bool _testExecute = false;
		public HTTPRequestBaseAction(BaseActionData actionData, zenririx.SPApps.Common.ServerActions.ActionsRunner.ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
		{
			TestExecute = runnerData.ContextData.TestExecution;
		}


		private bool TestExecute
		{
			get { return _testExecute; }
			set { _testExecute = value; }
		}

		protected abstract Task<HttpResponseMessage> SendRequest(HttpClient httpClient, HttpRequestMessage requestMessage, Dictionary<string, ExpressionEvaluationResult> values, string httpTriggerRequestsCount);

		protected abstract HttpMethod GetHttpMethod();

		/// <summary>
		/// The default sends no token; the result goes to CreateHttpClient and into response
		/// logging for subclasses to act on.
		/// </summary>
		protected virtual bool ShouldPassAuthorizationToken(System.Uri uri)
		{
			return false;
		}
		protected override async Task ExecuteActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
		{
			var values = GetEvaluationResultModel(evaluationResults);
			// GetUri throws HttpRequestException before any request is made if the evaluated Url
			// is not absolute, not https, or hits the block list.
			var uri = this.GetUri(values[HTTPRequestConstants.ApiUrl].EvaluationResult?.ToString());
			var shouldPassAuthorizationToken = this.ShouldPassAuthorizationToken(uri);
			var httpTriggerRequestCount = this.GetRequestsCount(uri);
			int retryCount;
			// Test executions always get a single attempt, so at most one backoff delay.
			if (this.TestExecute)
			{
				retryCount = 1;
			}
			else
			{
				if (!int.TryParse(HTTPAction_RetryCount, out retryCount))
				{
					retryCount = 1;
				}
			}
			// The initial backoff is 10000 ms and doubles after each retryable failure: with a
			// retry count of 3 and three throttled responses, the waits are 10, 20 and 40 seconds
			// before the final exception.
			await this.SendRequestWithRetryAsync(uri, values, shouldPassAuthorizationToken, httpTriggerRequestCount, retryCount, 10000);
		}

		protected virtual HttpClient CreateHttpClient(HttpRequestMessage requestMessage, bool shouldPassAuthorizationToken)
		{
			return new HttpClient { MaxResponseContentBufferSize = HTTPRequestConstants.MaxResponseContentBufferSize };
		}

		private async Task SendRequestWithRetryAsync(System.Uri uri, Dictionary<string, ExpressionEvaluationResult> values, bool shouldPassAuthorizationToken, string httpTriggerRequestCount, int maxRetries, int delay)
		{
			// A new request message and client are built for every attempt because HttpClient
			// refuses to send the same HttpRequestMessage twice.
			for (int retry = 0; retry < maxRetries; retry++)
			{
				HttpResponseMessage? httpResponseMessage = null;

				using (HttpRequestMessage requestMessage = new HttpRequestMessage(this.GetHttpMethod(), uri))
				using (var httpClient = this.CreateHttpClient(requestMessage, shouldPassAuthorizationToken))
				{
					try
					{
						httpResponseMessage = await this.SendRequest(httpClient, requestMessage, values, httpTriggerRequestCount).ConfigureAwait(false);
						// 429 and 503 are treated as throttling: the response is logged and
						// disposed, and the loop continues after the delay.
						if (httpResponseMessage.StatusCode == (System.Net.HttpStatusCode)429 || httpResponseMessage.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
						{
							TelemetryLogger.TrackException("Throttling initiated.", new Dictionary<string, string>
							{
						{ "Status", "Throttling" },
						{ "Title", this.ActionData?.Title },
						{ "URL", uri?.AbsoluteUri?.ToString() },
						{ "Method", this.GetHttpMethod().Method },
						{ "HttpStatusCode", httpResponseMessage.StatusCode.ToString() },
						{ "RetryCount", retry.ToString() },
							});
							httpResponseMessage?.Dispose();
							// Implement exponential backoff
							await Task.Delay(delay);
							delay *= 2; // Exponential
						}
						else
						{
							// Any non-success status makes GetResponseOutput throw an
							// HttpRequestException with no WebException inside, so the catch below
							// rethrows it instead of retrying.
							var h = await this.GetResponseOutput(httpResponseMessage, shouldPassAuthorizationToken);

							var httpResponseNormalizer = new HttpResponseNormalizer(h);
							httpResponseNormalizer.Normalize();
							this.SetResponseOutput(httpResponseNormalizer.Response);
							// Returning here is the only way out of the loop without an exception.
							return;
						}
					}
					catch (WebException ex)
					{
						httpResponseMessage?.Dispose();
						// Only DNS and connection failures are retried; other web exceptions are
						// rethrown with their original stack trace through ExceptionDispatchInfo.
						if (ex.Status == WebExceptionStatus.NameResolutionFailure || ex.Status == WebExceptionStatus.ConnectFailure)
						{
							TelemetryLogger.TrackException(ex, new Dictionary<string, string>
							{
						{ "Status", "Fail" },
						{ "Title", this.ActionData?.Title },
						{ "URL", uri?.AbsoluteUri?.ToString() },
						{ "Method", this.GetHttpMethod().Method },
						{ "Message", ex.Message },
						{ "WebExceptionStatus", ex.Status.ToString() },
						{ "RetryCount", retry.ToString() },
							});
							// Implement exponential backoff
							await Task.Delay(delay);
							delay *= 2; // Exponential
						}
						else { ExceptionDispatchInfo.Capture(ex).Throw(); }
					}
					catch (HttpRequestException r)
					{
						httpResponseMessage?.Dispose();
						// HttpClient wraps socket-level errors, so the same two statuses are
						// checked on the inner WebException.
						if (r.InnerException is WebException ex
						&& (ex.Status == WebExceptionStatus.NameResolutionFailure || ex.Status == WebExceptionStatus.ConnectFailure))
						{
							TelemetryLogger.TrackException(r, new Dictionary<string, string>
							{
						{ "Status", "Fail" },
						{ "Title", this.ActionData?.Title },
						{ "URL", uri?.AbsoluteUri?.ToString() },
						{ "Method", this.GetHttpMethod().Method },
						{ "Message", r.Message },
						{ "WebExceptionMessage", ex.Message },
						{ "WebExceptionStatus", ex.Status.ToString() },
						{ "RetryCount", retry.ToString() },
							});
							// Implement exponential backoff
							await Task.Delay(delay);
							delay *= 2; // Exponential
						}
						else { ExceptionDispatchInfo.Capture(r).Throw(); }
					}
					catch (TaskCanceledException ex)
					{
						// Cancellation, which includes HttpClient timeouts, is always retried
						// without inspecting its cause.
						TelemetryLogger.TrackException(ex, new Dictionary<string, string>
						{
						{ "Status", "TimedOut" },
						{ "Title", this.ActionData?.Title },
						{ "URL", uri?.AbsoluteUri?.ToString() },
						{ "Method", this.GetHttpMethod().Method },
						{ "Message", ex.Message },
						{ "RetryCount", retry.ToString() },
						});
						httpResponseMessage?.Dispose();

						// Implement exponential backoff
						await Task.Delay(delay);
						delay *= 2; // Exponential
					}
				}
			}

			// Reached only when every attempt ended in throttling or a retryable failure.
			throw new Exception(string.Format("All {0} retry attempts failed.", maxRetries));
		}

		/// <summary>
		/// A success response is parsed as JSON into an object; if that fails the raw text is used
		/// instead, and if reading the text also fails the result stays null and a warning goes to
		/// the log history.
		/// </summary>
		private async Task<object> GetResponseOutput(HttpResponseMessage httpResponseMessage, bool shouldPassAuthHeader)
		{
			object obj = null;
			if (httpResponseMessage == null)
			{
				throw new HttpRequestException("Null response");
			}
			string requestUrl;
			if (httpResponseMessage.IsSuccessStatusCode)
			{
				try
				{
					obj = await httpResponseMessage.Content.ReadAsAsync<object>().ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					requestUrl = httpResponseMessage.RequestMessage?.RequestUri?.AbsoluteUri;
					string message = "Error while calling Api after receiving SUCCESS status, Content/Request Type:" + this.ActionData.Title + " , calling the endpoint directly.";
					this.LogException(ex, message, requestUrl, shouldPassAuthHeader);

					try
					{
						obj = await httpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
					}
					catch (Exception ex2)
					{
						string message2 = "Error while receiving Api response text after receiving SUCCESS status, Content/Request Type:" + this.ActionData.Title + " , calling the endpoint directly.";
						this.LogException(ex2, message2, requestUrl, shouldPassAuthHeader);
						this.WriteWarningToLogHistory("Api Call Issue", ex2.Message);
					}
				}
			}
			else
			{
				// In this branch requestUrl holds the response body text, which becomes the inner
				// exception message when it is non-empty.
				requestUrl = string.Empty;
				try
				{
					requestUrl = await httpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
				}
				catch (Exception)
				{
				}

				TelemetryLogger.TrackException("Error while calling Api after receiving SUCCESS status.", new Dictionary<string, string>
				{
					{ "HttpStatusCode", httpResponseMessage.StatusCode.ToString() },
					{ "ReasonPhrase", httpResponseMessage.ReasonPhrase },
					{ "RequestText", requestUrl },
					{ "shouldPassAuthHeader", shouldPassAuthHeader.ToString() }
				});

				// For example, a 404 with reason Not Found produces "404 : Not Found".
				var Err = $"{(int)httpResponseMessage.StatusCode} : {httpResponseMessage.ReasonPhrase}";

				if (!string.IsNullOrEmpty(requestUrl))
				{
					throw new HttpRequestException(Err, new Exception(requestUrl));
				}

				throw new HttpRequestException(Err);
			}
			return obj;
		}

		protected abstract void SetResponseOutput(object output);

		/// <summary>
		/// For the Headers property each header value becomes its own evaluation entry. The name
		/// list and the value list are built in the same order, so index j ties them together; a
		/// first header with key Accept is named Headers.0.Accept. Other properties use the base
		/// handling.
		/// </summary>
		protected override List<string> ProcessEvaluationActionDataProperties(BaseActionData actionData, PropertyInfo prop, JsonPropertyAttribute propAttr)
		{
			var evaluationActionDataProperties = new List<string>();
			if (propAttr.PropertyName == HTTPRequestConstants.Headers)
			{
				List<HeaderModel> list = (List<HeaderModel>)prop.GetValue(actionData);

				for (int j = 0; j < list.Count; j++)
				{
					_dataActionHeaderProps.Add(propAttr.PropertyName + "." + j.ToString() + "." + list[j].Key);
					string evaluationActionDataProperty = PrepareValueAsString(list[j].Value.ToString());

					evaluationActionDataProperties.Add(evaluationActionDataProperty);
				}
				this.dataActionProps.AddRange(_dataActionHeaderProps);
				return evaluationActionDataProperties;
			}
			return base.ProcessEvaluationActionDataProperties(actionData, prop, propAttr);
		}
		/// <summary>
		/// Stays empty unless the action runs under an HTTP trigger; in that case the count is
		/// derived from the target URL and the incoming request headers.
		/// </summary>
		private string GetRequestsCount(Uri uri)
		{
			var requestsCount = string.Empty;
			if (this.ExecutionContext.HttpTriggerDataProvider != null)
			{
				var url = uri.ToString();
				var headers = this.ExecutionContext.HttpTriggerDataProvider.RequestHeaders;
				requestsCount = HttpTriggerRequestCountProvider.GetRequestsCount(url, headers);
			}

			return requestsCount;
		}

		private Uri GetUri(string url)
		{
			if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
			{
				throw new HttpRequestException("Url validation failed !");
			}

			if (!string.Equals(uri.Scheme, HTTPRequestConstants.AllowedUriScheme, StringComparison.OrdinalIgnoreCase))
			{
				throw new HttpRequestException("Url validation failed : Http Uri scheme is not allowed.");
			}

			if (HttpUrlPatternMatchExists(uri))
			{
				throw new HttpRequestException("Url validation failed : Http Uri scheme is not allowed.");
			}

			return uri;
		}

		/// <summary>
		/// True means blocked; the allow list is checked first and overrides any block pattern.
		/// </summary>
		private bool HttpUrlPatternMatchExists(Uri uri)
		{
			bool isMatch = false;

			string[] allowedDomains = _allowedDomains.Split(';');
			if (!IsMatch(allowedDomains, uri))
			{
				string[] blockDomains = _blockDomains.Split(';');
				isMatch = IsMatch(blockDomains, uri);
			}

			return isMatch;
		}

		private static bool IsMatch(string[] domains, Uri uri)
		{
			if (domains == null || uri == null)
			{
				return false;
			}

			string uriString = uri.ToString();
			string host = uri.Host;

			foreach (var domain in domains)
			{
				if (!string.IsNullOrWhiteSpace(domain))
				{
					var domainTrimmed = domain.Trim();

					// Convert wildcard pattern to regular expression
					string pattern = "^" + Regex.Escape(domainTrimmed).Replace(@"\*", ".*") + "$";

					// Check if the URI or host matches the pattern
					if (Regex.IsMatch(uriString, pattern, RegexOptions.IgnoreCase) || Regex.IsMatch(host, pattern, RegexOptions.IgnoreCase))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Records ex.ToString(), which includes the stack trace, as a property under the given
		/// message rather than as an exception object.
		/// </summary>
		private void LogException(Exception ex, string message, string requestUrl, bool shouldPassAuthHeader)
		{
			TelemetryLogger.TrackException(message, new Dictionary<string, string>
			{
				{ "URL", requestUrl },
				{ "Method", this.GetHttpMethod().Method },
				{ "My Exception Message", ex.ToString() },
				{ "shouldPassAuthHeader", shouldPassAuthHeader.ToString() }
			});
		}
		#endregion
	}
}
