/*
 * Fetches one Korto record over HTTP and publishes it as the action's output.
 * ExecuteKortoActionAsync resolves the API key, the record id and an optional external id from the
 * evaluated expressions. It then builds a GET URI on the tenant's record API with those ids as
 * query parameters and reads the response body as a RecordDTO. The DTO is copied into a
 * RecordOutput and passed to SetOutput, so output is set only when the request, the status check
 * and deserialization all succeed.
 */
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Actions.Korto.Models;
using zenririx.SPApps.Common.ServerActions.Actions.Korto.Outputs;
using zenririx.SPApps.Common.ServerExpressions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.Korto.Record.GetRecord
{
    public class GetRecordAction : KortoActionBase
    {
        private GetRecordActionData _actionData;

        public GetRecordAction(GetRecordActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            _actionData = actionData;
        }

        protected override async Task ExecuteKortoActionAsync(List<ExpressionEvaluationResult> evaluationResults)
        {
            ExecutionData execData = GetExecutionData(evaluationResults);
            var uri = GetUri(execData);
            // This is declared outside the using block so the DTO outlives the client; it stays
            // null only if an exception has already left the method.
            RecordDTO record = null;
            using (HttpClient httpClient = new KortoHttpClient(execData.ApiKey))
            {
                try
                {
                    record = await GetRecordAsync(httpClient, uri);
                }
                catch (Exception ex)
                {
                    // This wraps failures from the request, the status check, body parsing and the
                    // null check in GetRecordAsync, keeping the cause as InnerException.
                    throw new Exception("Failed to get Korto record", ex);
                }
            }

            // The output is built after the client is disposed, which works because GetRecordAsync
            // has already read the whole body into the DTO.
            RecordOutput output = new RecordOutput();
            output.SetupFromDTO(record);
            SetOutput(output);
        }

        private Uri GetUri(ExecutionData data)
        {
            UriBuilder uriBuilder = new UriBuilder(KortoSettings.GetRecordAPI(_actionData.KortoTenantUrl));

            Dictionary<string, string> queryParam = new Dictionary<string, string>() { [nameof(data.RecordId)] = data.RecordId };
            if (!string.IsNullOrEmpty(data.ExternalRecordId))
            {
                queryParam[nameof(data.ExternalRecordId)] = data.ExternalRecordId;
            }

            // Values are escaped before joining, so an id holding "&" or "=" stays one value.
            // Example: RecordId "12" alone gives "RecordId=12".
            uriBuilder.Query = string.Join("&", queryParam.Select(kvp => $"{kvp.Key}={Uri.EscapeDataString(kvp.Value)}"));

            return uriBuilder.Uri;
        }

        private async Task<RecordDTO> GetRecordAsync(HttpClient client, Uri uri)
        {
            HttpResponseMessage response = await client.GetAsync(uri);
            await ThrowErrorOnBadResponseAsync(response);
            // This runs only after the status check has returned, and a body that deserializes to
            // null is treated as an error instead of producing empty output.
            RecordDTO record = await response.Content.ReadAsAsync<RecordDTO>();
            if (record == null)
            {
                throw new Exception("Returned record is null");
            }

            return record;
        }

        private ExecutionData GetExecutionData(List<ExpressionEvaluationResult> evaluationResults)
        {
            ExecutionData data = new ExecutionData();

            // Lookups use the names ApiKey, RecordId and ExternalRecordId. A name absent from the
            // model throws KeyNotFoundException, and a null EvaluationResult becomes null and
            // fails the empty check.
            Dictionary<string, ExpressionEvaluationResult> evaluationResultsModel = GetEvaluationResultModel(evaluationResults);

            //API Key
            data.ApiKey = evaluationResultsModel[nameof(_actionData.ApiKey)].EvaluationResult?.ToString();
            if (string.IsNullOrEmpty(data.ApiKey))
            {
                throw new Exception("API key cannot be empty");
            }

            //RecordId
            data.RecordId = evaluationResultsModel[nameof(_actionData.RecordId)].EvaluationResult?.ToString();
            if (string.IsNullOrEmpty(data.RecordId))
            {
                throw new Exception("RecordId cannot be empty");
            }

            //ExternalRecordId
            data.ExternalRecordId = evaluationResultsModel[nameof(_actionData.ExternalRecordId)].EvaluationResult?.ToString();

            return data;
        }

        private class ExecutionData
        {
            public string ApiKey;
            public string RecordId;
            public string ExternalRecordId;
        }
    }
}
