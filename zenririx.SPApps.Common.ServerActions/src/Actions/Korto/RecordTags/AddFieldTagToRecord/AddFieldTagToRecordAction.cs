/*
 * Adds a tag value to a Korto record. Evaluated expressions are first turned into validated
 * request values. Those values become query parameters on a POST to the URL that
 * KortoSettings.GetRecordTagValueAPI builds from the tenant URL. The first record in the JSON
 * array reply is mapped to a RecordOutput and handed to SetOutput. AdjustActionData must run
 * before BuildRequestUri, which reads its result, while the tenant URL comes straight from the
 * stored action data.
 */
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Actions.Korto.Models;
using zenririx.SPApps.Common.ServerActions.Actions.Korto.Outputs;
using zenririx.SPApps.Common.ServerExpressions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.Korto.RecordTags.AddFieldTagToRecord
{
    public class AddFieldTagToRecordAction : KortoActionBase
    {
        /// <summary>
        /// Raw, unevaluated settings; only KortoTenantUrl is read from here as a value, while the
        /// others are read back from the evaluation results.
        /// </summary>
        private AddFieldTagToRecordActionData _actionData;
        private AddFieldTagToRecordActionData ActionData { get { return _actionData; } }
        private void SetActionData(AddFieldTagToRecordActionData d) { _actionData = d; }

        public AddFieldTagToRecordAction(AddFieldTagToRecordActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            SetActionData(actionData);
        }

        protected async override Task ExecuteKortoActionAsync(List<ExpressionEvaluationResult> evaluationResults)
        {
            AdjustedActionData adjustedActionData = AdjustActionData(evaluationResults);
            Uri uri = BuildRequestUri(adjustedActionData);

            RecordDTO dto = null;
            // The client is built with the evaluated API key and disposed as soon as the reply has
            // been read, before the DTO is mapped.
            using (KortoHttpClient httpClient = new KortoHttpClient(adjustedActionData.ApiKey))
            {
                try
                {
                    dto = await GetDTOFromResponseAsync(httpClient, uri);
                }
                catch (Exception ex)
                {
                    // Any failure inside the request, including the empty-reply exception thrown
                    // in GetDTOFromResponseAsync, surfaces as this one generic exception, with the
                    // cause kept as the inner exception.
                    throw new Exception("Failed to get a DTO from the response. Please check the inputs and try again. If the issue persists, please contact support.", ex);
                }
            }

            RecordOutput output = new RecordOutput();
            output.SetupFromDTO(dto);

            SetOutput(output);
        }

        private async Task<RecordDTO> GetDTOFromResponseAsync(HttpClient client, Uri uri)
        {
            // Null content means every value travels in the query string, so the POST has no body.
            HttpResponseMessage response = await client.PostAsync(uri, null);

            // Awaited before the body is read, so the content is parsed only once this check
            // returns.
            await ThrowErrorOnBadResponseAsync(response);

            // The reply is read as a JSON array of records even though one record is tagged; only
            // its first element is used.
            List<RecordDTO> results = await response.Content.ReadAsAsync<List<RecordDTO>>();

            RecordDTO result = results.FirstOrDefault();

            // An empty array gives null here: for example, a body of [] yields no record and
            // raises this exception.
            if (result == null)
            {
                throw new Exception("No record found in the response. Please check the inputs and try again. If the issue persists, please contact support.");
            }

            return result;
        }

        private Uri BuildRequestUri(AdjustedActionData ad)
        {
            UriBuilder builder = new UriBuilder(KortoSettings.GetRecordTagValueAPI(ActionData.KortoTenantUrl));

            // The RecordId, TagName and TagValue keys are always sent, and TagValue may be null or
            // empty because it is never validated.
            Dictionary<string, string> queryParameters = new Dictionary<string, string>
            {
                { "RecordId", ad.RecordId },
                { "TagName", ad.TagName },
                { "TagValue", ad.TagValue }
            };

            // ExternalRecordId is optional and is added only when it has a value.
            if (!string.IsNullOrEmpty(ad.ExternalRecordId))
            {
                queryParameters["ExternalRecordId"] = ad.ExternalRecordId;
            }

            // Keys and values are URL-encoded and joined with &, so a TagName of "Due date"
            // becomes TagName=Due+date.
            builder.Query = string.Join("&", queryParameters.Select(kvp => $"{WebUtility.UrlEncode(kvp.Key)}={WebUtility.UrlEncode(kvp.Value)}"));

            return builder.Uri;
        }

        /// <summary>
        /// Resolves each configured expression to its evaluated value; the lookup keys are the
        /// settings' names.
        /// </summary>
        private AdjustedActionData AdjustActionData(List<ExpressionEvaluationResult> evaluationResults)
        {
            AdjustedActionData ad = new AdjustedActionData();

            Dictionary<string, ExpressionEvaluationResult> evaluationResultModel = GetEvaluationResultModel(evaluationResults);

            // The indexer throws KeyNotFoundException when no result exists for a setting name,
            // and a null evaluation result becomes a null string through ?.
            ad.ApiKey = evaluationResultModel[nameof(ActionData.ApiKey)].EvaluationResult?.ToString();

            // Checks run in the order ApiKey, RecordId, TagName, so the first missing value
            // decides which message is thrown.
            if (string.IsNullOrEmpty(ad.ApiKey))
            {
                throw new Exception("APIKey is not valid. Please check the record Id and try again. If the issue persists, please contact support.");
            }

            ad.RecordId = evaluationResultModel[nameof(ActionData.RecordId)].EvaluationResult?.ToString();

            if (string.IsNullOrEmpty(ad.RecordId))
            {
                throw new Exception("RecordId is not valid. Please check the record Id and try again. If the issue persists, please contact support.");
            }

            // ExternalRecordId and TagValue are not checked, so empty values pass through.
            ad.ExternalRecordId =  evaluationResultModel[nameof(ActionData.ExternalRecordId)].EvaluationResult?.ToString();

            ad.TagName = evaluationResultModel[nameof(ActionData.TagName)].EvaluationResult?.ToString();

            if (string.IsNullOrEmpty(ad.TagName))
            {
                throw new Exception("TagName is not valid. Please check the tag name and try again. If the issue persists, please contact support.");
            }

            ad.TagValue = evaluationResultModel[nameof(ActionData.TagValue)].EvaluationResult?.ToString();

            return ad;
        }

        /// <summary>
        /// Evaluated, validated request values are built fresh on each run by AdjustActionData and
        /// read by BuildRequestUri and the client constructor.
        /// </summary>
        private class AdjustedActionData
        {
            public string RecordId { get; set; }

            public string ExternalRecordId { get; set; }

            public string TagName { get;set;}

            public string TagValue {get;set;}

            public string ApiKey { get; set; }
        }
    }
}
