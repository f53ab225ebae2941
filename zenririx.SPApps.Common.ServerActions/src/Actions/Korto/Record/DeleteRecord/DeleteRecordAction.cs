/*
 * Deletes one Korto record over HTTP as a server action. ExecuteKortoActionAsync first turns the
 * evaluated expressions into an ExecutionData holding the API key, the record id and an optional
 * external id. It then builds a DELETE URI from the tenant URL on the action data, with those ids
 * as query parameters, and sends it through a KortoHttpClient created with the API key. The action
 * sets no output; it succeeds when the response passes ThrowErrorOnBadResponseAsync.
 */
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Actions.Korto.Models;
using zenririx.SPApps.Common.ServerExpressions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.Korto.Record.DeleteRecord
{
    public class DeleteRecordAction : KortoActionBase
    {
        private DeleteRecordActionData _actionData;

        public DeleteRecordAction(DeleteRecordActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            _actionData = actionData;
        }

        protected override async Task ExecuteKortoActionAsync(List<ExpressionEvaluationResult> evaluationResults)
        {
            // Validation runs before the client is created and outside the try block, so an empty
            // API key or record id surfaces with its own message and is not wrapped as a delete
            // failure.
            ExecutionData execData = GetExecutionData(evaluationResults);
            var uri = GetUri(execData);
            // The client is disposed when this block ends, after the awaited delete has finished
            // or thrown.
            using (HttpClient httpClient = new KortoHttpClient(execData.ApiKey))
            {
                try
                {
                    await DeleteRecordAsync(httpClient, uri);
                }
                catch (Exception ex)
                {
                    // Any failure from the request or from ThrowErrorOnBadResponseAsync is
                    // rethrown under one message, with the original kept as InnerException.
                    throw new Exception("Failed to delete Korto record", ex);
                }
            }
        }

        private Uri GetUri(ExecutionData data)
        {
            UriBuilder uriBuilder = new UriBuilder(KortoSettings.GetRecordAPI(_actionData.KortoTenantUrl));

            // RecordId is always sent; ExternalRecordId joins it only when it is non-empty.
            Dictionary<string, string> queryParam = new Dictionary<string, string>() { [nameof(data.RecordId)] = data.RecordId };
            if (!string.IsNullOrEmpty(data.ExternalRecordId))
            {
                queryParam[nameof(data.ExternalRecordId)] = data.ExternalRecordId;
            }

            // Values are escaped before joining, so an id holding "&" or "=" stays one value.
            // Example: RecordId "12" and ExternalRecordId "A7" give
            // "RecordId=12&ExternalRecordId=A7".
            uriBuilder.Query = string.Join("&", queryParam.Select(kvp => $"{kvp.Key}={Uri.EscapeDataString(kvp.Value)}"));

            return uriBuilder.Uri;
        }

        private async Task<bool> DeleteRecordAsync(HttpClient client, Uri uri)
        {
            HttpResponseMessage response = await client.DeleteAsync(uri);
            await ThrowErrorOnBadResponseAsync(response);

            return true;
        }

        private ExecutionData GetExecutionData(List<ExpressionEvaluationResult> evaluationResults)
        {
            ExecutionData data = new ExecutionData();

            // The model is keyed by name, so a name absent from it makes the dictionary indexer
            // throw KeyNotFoundException, and a null EvaluationResult becomes a null string that
            // the empty checks reject.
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
