/*
 * Posts an evaluated JSON body to an evaluated URL and publishes the parsed reply as the action's
 * output. ExecuteActionAsync looks up both results, sends them through PostExecuteAsync, reads the
 * body with Normalize and passes it to HttpResponseNormalizer, whose Response becomes
 * ResponseBody. Read and HTTP failures are reported to TelemetryLogger before an exception is
 * thrown or a fallback value is used.
 */
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.Actions.HTTPRequest;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.StartPowerAutomateFlow
{
    internal class StartPowerAutomateFlowAction : BaseAction
    {
        private StartPowerAutomateFlowActionData _actionData;

        public StartPowerAutomateFlowAction(StartPowerAutomateFlowActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            ActionData = actionData;
        }

        protected StartPowerAutomateFlowActionData ActionData { get => _actionData; set => _actionData = value; }

        protected override async Task ExecuteActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
			var resultModel = GetEvaluationResultModel(evaluationResults);

			// The keys come from nameof, so they match the JsonProperty names in
			// StartPowerAutomateFlowActionData.
			string url = resultModel[nameof(ActionData.URL)].EvaluationResult.ToString();
			// Body is kept as an object and JSON-serialized before sending. A string result is
			// therefore sent as a JSON string literal: abc goes out as "abc" with quotes.
			var body = resultModel[nameof(ActionData.JSONBody)].EvaluationResult;

			var response = await PostExecuteAsync(url, body);

			var responseContent = await Normalize(response);

			var normalizer = new HttpResponseNormalizer(responseContent);
			normalizer.Normalize();

			StartPowerAutomateFlowActionOutput output = new StartPowerAutomateFlowActionOutput()
			{
				ResponseBody = normalizer.Response
			};

			SetOutput(output);
		}

		/// <summary>
		/// A new HttpClient is created for each call and disposed when the call returns.
		/// </summary>
		private async Task<HttpResponseMessage> PostExecuteAsync(string url, object body)
        {
            using (var client = new HttpClient())
            {
                var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

                var response = await client.PostAsync(url, content);
                // A non-2xx status throws an HttpRequestException at this point, before Normalize
                // reads any content.
                response.EnsureSuccessStatusCode();

                return response;
            }
        }

        /// <summary>
        /// Reads the body as a deserialized object first. If that fails, it logs the failure with
        /// the URL and falls back to the raw string, or to null if that read also fails.
        /// </summary>
        private async Task<object> Normalize(HttpResponseMessage response)
        {
            object content = null;

            // A missing response is rejected before any content is read.
            if (response == null) throw new HttpRequestException("No HTTP response received");

            try
            {
                content = await response.Content.ReadAsAsync<object>();
            }
            catch (Exception ex)
            {
                TelemetryLogger.TrackException($"{nameof(ActionsRunnerException)}.JSONParsingFailed", new Dictionary<string, string>
                {
                    { nameof(ActionData.URL), ActionData.URL },
                    { "Caller.Function", "HttpResponseNormalizer.ConvertToJObject" },
                    { "Exception Message", ex.Message }
                });

                try
                {
                    content = await response.Content.ReadAsStringAsync();
                }
                catch (Exception)
                {
                    content = null;
                }
            }

            // A failed status with a non-empty body is logged and thrown, for example 404 Not
            // Found becomes "404 : Not Found" with the body in the inner exception. An empty body
            // falls through and the content read earlier is returned.
            if (!response.IsSuccessStatusCode)
            {
                string errorContent = string.Empty;

                try
                {
                    errorContent = await response.Content.ReadAsStringAsync();
                }
                catch (Exception)
                {
                }

                if (!string.IsNullOrEmpty(errorContent))
                {
                    TelemetryLogger.TrackException($"{nameof(ActionsRunnerException)}.HTTPErrorResponseReceived", new Dictionary<string, string>
                    {
                        { "Caller.Object", response.StatusCode.ToString() },
                        { "Caller.Function", response.ReasonPhrase },
                        { "Message", errorContent  }
                    });

                    throw new HttpRequestException($"{(int)response.StatusCode} : {response.ReasonPhrase}", new Exception(errorContent));
                }
            }

            return content;
        }
    }
}
