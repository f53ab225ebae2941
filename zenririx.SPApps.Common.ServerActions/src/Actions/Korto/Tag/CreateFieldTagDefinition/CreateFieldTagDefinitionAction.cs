/*
 * Creates a tag definition in Korto. Evaluated expressions are first validated into request
 * values. Those values are sent as query parameters in a bodiless POST to the URL that
 * KortoSettings.GetTagAPI builds from the tenant URL. The single tag object in the JSON reply is
 * mapped to a TagOutput and handed to SetOutput. AdjustActionData has to run first because
 * BuildRequestUri and the client both read its result.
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

namespace zenririx.SPApps.Common.ServerActions.Actions.Korto.Tag.CreateFieldTagDefinition
{
    public class CreateFieldTagDefinitionAction : KortoActionBase
    {
        private CreateFieldTagDefinitionActionData _actionData;

        private CreateFieldTagDefinitionActionData ActionData { get { return _actionData; } }
        private void SetActionData(CreateFieldTagDefinitionActionData d) { _actionData = d; }

        public CreateFieldTagDefinitionAction(CreateFieldTagDefinitionActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            SetActionData(actionData);
        }

        protected async override Task ExecuteKortoActionAsync(List<ExpressionEvaluationResult> evaluationResults)
        {
            AdjustedActionData adjustedActionData = AdjustActionData(evaluationResults);
            Uri uri = BuildRequestUri(adjustedActionData);

            TagDTO dto = null;
            // The client holds the evaluated API key and is disposed once the reply has been read.
            using (KortoHttpClient httpClient = new KortoHttpClient(adjustedActionData.ApiKey))
            {
                try
                {
                    dto = await GetDTOFromResponseAsync(httpClient, uri);
                }
                catch (Exception ex)
                {
                    // Wraps every failure in the request, including the null-reply exception from
                    // GetDTOFromResponseAsync, and keeps the cause as the inner exception.
                    throw new Exception("Failed to get a DTO from the response. Please check the inputs and try again. If the issue persists, please contact support.", ex);
                }
            }

            TagOutput output = new TagOutput();
            output.SetupFromDTO(dto);

            SetOutput(output);
        }

        private async Task<TagDTO> GetDTOFromResponseAsync(HttpClient client, Uri uri)
        {
            HttpResponseMessage response = await client.PostAsync(uri, null);

            await ThrowErrorOnBadResponseAsync(response);

            // Unlike the record tag action, the reply here is read as one JSON object, not an
            // array.
            TagDTO result = await response.Content.ReadAsAsync<TagDTO>();

            // A reply that deserializes to null is treated as having no result and raises the
            // exception below.
            if (result != null)
            {
                return result;
            }
            else
            {
                throw new Exception("No record found in the response. Please check the inputs and try again. If the issue persists, please contact support.");
            }
        }

        private Uri BuildRequestUri(AdjustedActionData ad)
        {
            UriBuilder builder = new UriBuilder(KortoSettings.GetTagAPI(ActionData.KortoTenantUrl));

            // All three keys are always sent, so the query always has the form
            // TagName=…&TagSource=…&TagValueType=…, even when TagSource (always empty) or
            // TagValueType carries no value.
            Dictionary<string, string> queryParameters = new Dictionary<string, string>
            {
                { "TagName", ad.TagName },
                { "TagSource", ad.TagSource },
                { "TagValueType", ad.TagValueType }
            };

            builder.Query = string.Join("&", queryParameters.Select(kvp => $"{WebUtility.UrlEncode(kvp.Key)}={WebUtility.UrlEncode(kvp.Value)}"));

            return builder.Uri;
        }

        private AdjustedActionData AdjustActionData(List<ExpressionEvaluationResult> evaluationResults)
        {
            AdjustedActionData ad = new AdjustedActionData();

            Dictionary<string, ExpressionEvaluationResult> evaluationResultModel = GetEvaluationResultModel(evaluationResults);

            // A missing setting name makes the indexer throw KeyNotFoundException, and a null
            // evaluation result gives a null string.
            ad.ApiKey = evaluationResultModel[nameof(ActionData.ApiKey)].EvaluationResult?.ToString();

            // ApiKey is checked before TagName, so a missing key is reported first.
            if (string.IsNullOrEmpty(ad.ApiKey))
            {
                throw new Exception("APIKey is not valid. Please check the record Id and try again. If the issue persists, please contact support.");
            }

            ad.TagName = evaluationResultModel[nameof(ActionData.TagName)].EvaluationResult?.ToString();

            if (string.IsNullOrEmpty(ad.TagName))
            {
                throw new Exception("TagName is not valid. Please check the tag name and try again. If the issue persists, please contact support.");
            }

            // TagValueType is passed through without validation and may be null or empty.
            ad.TagValueType = evaluationResultModel[nameof(ActionData.TagValueType)].EvaluationResult?.ToString();

            return ad;
        }

        /// <summary>
        /// Evaluated values for one run; TagSource is fixed and has no matching stored setting, so
        /// it is never evaluated.
        /// </summary>
        private class AdjustedActionData
        {
            public string TagName { get; set; }

            public string TagValueType { get; set; }

            public string ApiKey { get; set; }

            public string TagSource { get { return string.Empty; } }
        }
    }
}
