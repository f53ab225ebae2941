/*
 * Stops sharing for one list item through a SharePoint REST call. The item id is read from the
 * evaluated expressions, and the target list is loaded to get its id. A JSON POST is then sent to
 * the item's StopSharingHiddenItem endpoint on the current web. A non-success HTTP status becomes
 * an exception carrying the message parsed from the response body, and every failure inside that
 * call is rewrapped with the item id. On success the item id is written back as the action's
 * output.
 */
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.Actions.ListCommon;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Configurations;
using zenririx.SPApps.Common.ServerActions.Exceptions;
using zenririx.SPApps.Common.ServerActions.Http;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerServices;
using zenririx.PartnerPortal.Shared.HttpRequest;
using zenririx.SPApps.Common.ServerUtilities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.StopSharingItem
{
    public class StopSharingItemAction : ListAction
    {
        /// <summary>
        /// Holds the item id for the current run; ExecuteListActionAsync sets it before
        /// StopSharingHiddenItemAsync reads it to build the request URL.
        /// </summary>
        private SharingItemInput input;

        public StopSharingItemAction(StopSharingItemActionData actionData, ExecuteActionsRunnerData runnerData)
                : base(actionData, runnerData)
        {
            ActionData = actionData;
        }

        /// <summary>
        /// Hides the base property with the typed data so ListUrl and ListUrlType are reachable
        /// here; the constructor fills it with the same object passed to the base.
        /// </summary>
        protected new StopSharingItemActionData ActionData { get; set; }

        protected override async Task ExecuteListActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            var evaluationResultModel = GetEvaluationResultModel(evaluationResults);

            var itemId = evaluationResultModel[Actions.StopSharingItem.InputData.ItemId].EvaluationResult?.ToString();
            input = new SharingItemInput
            {
                ItemId = itemId
            };

            // This check sits outside the try block, so a missing id surfaces with its own message
            // instead of the generic failure wrapper below.
            if (!IsPropertySet(itemId))
            {
                throw new Exception($"{Actions.StopSharingItem.InputData.ItemId} was not provided");
            }

            try
            {
                await StopSharingHiddenItemAsync();

                SetOutput(new OutputData
                {
                    ItemId = itemId
                });
            }
            catch (Exception ex)
            {
                // Wraps any error from loading the list, sending the request or a non-success
                // status, keeping the original as the inner exception.
                throw new Exception($"Failed to stop sharing for item with id {itemId}.", ex);
            }
        }

        private async Task StopSharingHiddenItemAsync()
        {
            var targetList = await ListActionDataManager.LoadListAsync(ActionData.ListUrl, ActionData.ListUrlType, LoadListProps, false);
            // The list id goes in as a guid literal and the item id is placed in the path exactly
            // as evaluated.
            var requestUri = new Uri(UrlUtility.CombineUrl(ExecutionContext.WebUrl, $@"/_api/web/lists(guid'{targetList.Id}')/items({input.ItemId})/StopSharingHiddenItem"));
            var requestData = JsonConvert.SerializeObject(new
            {
                listUrl = ActionData.ListUrl
            });
            var response = await SendHttpPostRequestAsync(requestUri, requestData);

            if (!response.IsSuccessStatusCode)
            {
                throw new Exception(SPRestAPIExecutor.GetErrorMessageFromResponse(await response.Content.ReadAsStringAsync()));
            }
        }

        private async Task<System.Net.Http.HttpResponseMessage> SendHttpPostRequestAsync(Uri uri, string content)
        {
            using (var requestMessage = new System.Net.Http.HttpRequestMessage())
            {
                requestMessage.RequestUri = uri;
                requestMessage.Method = System.Net.Http.HttpMethod.Post;
                requestMessage.Content = new System.Net.Http.StringContent(content);
                requestMessage.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                // The client is built from this request, the web URL and the client context; it
                // and the request message are both disposed once SendAsync returns.
                using (var httpClient = global::zenririx.Common.SPAccessProvider.Http.SPHttpClientProvider.CreateSharePointAPIRequestClient(requestMessage, ExecutionContext.WebUrl, ExecutionContext.ClientContext))
                {
                    return await httpClient.SendAsync(requestMessage);
                }
            }
        }

        private sealed class SharingItemInput
        {
            public string ItemId { get; set; }
        }

        private sealed class OutputData
        {
            public string ItemId { get; set; }
        }
    }
}
