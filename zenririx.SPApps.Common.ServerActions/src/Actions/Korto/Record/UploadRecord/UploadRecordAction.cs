/*
 * Uploads the file attached to a SharePoint list item to the Korto record API and publishes the
 * created record as the action's output. Inputs are first read from evaluated expressions and
 * validated. CSOM then loads the item's file, its FileRef and a binary stream, and the file is
 * posted as multipart form data with query parameters built from the inputs. The JSON reply
 * becomes a RecordDTO, which is merged with the SharePoint URLs and item id into an
 * UploadRecordActionOutput.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPApps.Common.ServerActions.Actions.ListItemCommon;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using zenririx.SPApps.Common.ServerActions.Actions.Korto.Models;
using zenririx.SPApps.Common.ServerActions.Actions.Korto.Outputs;
using zenririx.SPApps.Common.ServerAPI.Utilities;

namespace zenririx.SPApps.Common.ServerActions.Actions.Korto.Record.UploadRecord
{
    public class UploadRecordAction : ListItemAction
    {
        private UploadRecordActionData mActionData;

        public UploadRecordAction(UploadRecordActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            ActionData = actionData;
        }

        /// <summary>
        /// Hides the base ActionData with the typed instance so that KortoTenantUrl can be read
        /// directly.
        /// </summary>
        private new UploadRecordActionData ActionData { get => mActionData; set => mActionData = value; }

        protected override async Task ExecuteSpecificListActionAsync(List list, ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            // Validation runs before any SharePoint or HTTP call, so bad inputs fail without
            // network traffic.
            var model = InitAndValidateInputs(evaluationResults);

            ClientRuntimeContext clientContext = list.Context;
            File file = null;

            try
            {
                file = list.GetItemById(model.ListItemId).File;

                // FileRef must be requested explicitly on ListItemAllFields because it is read
                // later to build the file name and URLs.
                clientContext.Load(file, list => list.ListItemAllFields["FileRef"]);
                clientContext.Load(file);

                await clientContext.ExecuteQueryRetryAsync();
            }
            catch (Exception e)
            {
                // The list's root folder URL is loaded only for the error message, so that it
                // names which list lacked the file.
                var listData = list.RootFolder;
                listData.EnsureProperty(list => list.ServerRelativeUrl);

                throw new Exception($"The file for list item {model.ListItemId} could not be uploaded to Korto. Please check that the file exists on the item in the list {listData.ServerRelativeUrl}", e);
            }

            // The stream's Value is empty until the following ExecuteQuery runs, so these two
            // steps must stay in this order.
            var fileStream = file.OpenBinaryStream();
            await clientContext.ExecuteQueryRetryAsync();

            var fileServerRelativeUrl = (file.ListItemAllFields["FileRef"]).ToString();
            var fileName = System.IO.Path.GetFileName(fileServerRelativeUrl);

            // Only the scheme and host are kept from the context URL because FileRef is already
            // server-relative from the root, which keeps the site path from appearing twice.
            var fileUrl = UrlUtility.CombineUrl(new Uri(list.Context.Url).GetLeftPart(UriPartial.Authority), fileServerRelativeUrl);

            using (var fileContent = fileStream.Value)
            {
                var uriBuilder = new UriBuilder(KortoSettings.GetRecordAPI(ActionData.KortoTenantUrl));

                // createdAt uses the round-trip "o" format of the current UTC time.
                var query = new Dictionary<string, string>()
                {
                    { "filename", fileName },
                    { "externalRecordId", model.ExternalRecordId },
                    { "fileUrl", fileUrl },
                    { "createdAt", DateTime.UtcNow.ToString("o") }
                };

                // Actor and CreatedBy are sent only when non-empty, so the API never receives
                // blank values for them.
                if (!string.IsNullOrEmpty(model.Actor))
                {
                    query["actor"] = model.Actor;
                }
                if (!string.IsNullOrEmpty(model.CreatedBy))
                {
                    query["createdBy"] = model.CreatedBy;
                }

                // Values are escaped with EscapeDataString but keys are not; a file name such as
                // "a b.pdf" is sent as "a%20b.pdf".
                uriBuilder.Query = string.Join("&", query.Select((keyValue) => $"{keyValue.Key}={Uri.EscapeDataString(keyValue.Value)}"));

                var requestUrl = uriBuilder.Uri;

                RecordDTO recordDTO = null;

                // The client is created per upload with the validated API key and is disposed as
                // soon as the request completes.
                using (var httpClient = new KortoHttpClient(model.ApiKey))
                {
                    try
                    {
                        recordDTO = await UploadFileToKortoAsync(httpClient, requestUrl, fileContent, fileName);
                    }
                    catch (Exception e)
                    {
                        throw new Exception("Failed to upload record to Korto.", e);
                    }
                }

                var record = new UploadRecordActionOutput()
                {
                    FileUrl = fileUrl,
                    FileServerRelativeUrl = fileServerRelativeUrl,
                    ListItemId = model.ListItemId
                };
                // SetupFromDTO fills the remaining output fields from Korto's reply.
                record.SetupFromDTO(recordDTO);

                SetOutput(record);
            }
        }

        /// <summary>
        /// ApiKey and ExternalRecordId must be non-empty, while Actor and CreatedBy may be null.
        /// ListItemId must parse as an int above zero: "12" gives 12, but "0", "-3" or "abc" throw.
        /// </summary>
        private Model InitAndValidateInputs(List<ExpressionEvaluationResult> evaluationResults)
        {
            var dict = GetEvaluationResultModel(evaluationResults);
            var model = new Model();
            model.ApiKey = dict[nameof(ActionData.ApiKey)].EvaluationResult?.ToString();
            if (string.IsNullOrEmpty(model.ApiKey))
            {
                throw new Exception($"'{nameof(ActionData.ApiKey)}' can't be empty");
            }
            model.ExternalRecordId = dict[nameof(ActionData.ExternalRecordId)].EvaluationResult?.ToString();
            if (string.IsNullOrEmpty(model.ExternalRecordId))
            {
                throw new Exception($"'{nameof(ActionData.ExternalRecordId)}' is required");
            }
            model.Actor = dict[nameof(ActionData.Actor)].EvaluationResult?.ToString();
            model.CreatedBy = dict[nameof(ActionData.CreatedBy)].EvaluationResult?.ToString();

            int itemId;
            bool isItemIdValid = int.TryParse(dict[nameof(ActionData.ListItemId)].EvaluationResult?.ToString(), out itemId);

            if (isItemIdValid && itemId > 0)
            {
                model.ListItemId = itemId;
            }
            else
            {
                throw new Exception("List item id must be a positive number");
            }

            return model;
        }

        private async Task<RecordDTO> UploadFileToKortoAsync(HttpClient client,
                                                             Uri requestUri,
                                                             System.IO.Stream fileContent,
                                                             string fileName)
        {
            // The stream is posted under the form field "file" with the SharePoint file name.
            var fileStreamContent = new StreamContent(fileContent);
            using var multipartContent = new MultipartFormDataContent();

            multipartContent.Add(fileStreamContent, "file", fileName);

            var httpResponse = await client.PostAsync(requestUri, multipartContent);

            // Non-success responses are turned into exceptions here, before the body is parsed.
            await ThrowErrorOnBadResponseAsync(httpResponse);

            var response = await httpResponse.Content.ReadAsAsync<RecordDTO>();

            // A reply that deserialises to null is treated as a failure, so the caller never gets
            // a null record.
            if (response == null)
            {
                throw new Exception("Could not parse file's record creation response");
            }
            return response;
        }

        /// <summary>
        /// Holds the validated input values for a single execution.
        /// </summary>
        private class Model
        {
            public string ApiKey { get; set; }
            public int ListItemId { get; set; }
            public string ExternalRecordId { get; set; }
            public string Actor { get; set; }
            public string CreatedBy { get; set; }
        }
    }
}
