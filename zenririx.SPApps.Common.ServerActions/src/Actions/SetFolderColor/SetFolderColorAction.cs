/*
 * Sets the color of a SharePoint folder from an action's evaluated expressions. ExecuteActionAsync
 * stores the evaluated color and folder path in a private holder. It rejects an unknown color or
 * an empty path before any request is made. SetFolderColorAsync then normalizes the path, checks
 * that the folder exists and posts a color tag through SendPostRequestAsync, so the holder must be
 * filled first.
 */
using Microsoft.SharePoint.Client;
using zenririx.Common.SPAccessProvider.Http;
using zenririx.PartnerPortal.Shared.HttpRequest;
using zenririx.SPApps.Common.CamlQuery;
using zenririx.SPApps.Common.ServerActions.ActionException;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerExpressions;
using System.Net.Http;
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;

namespace zenririx.SPApps.Common.ServerActions.Actions.SetFolderColor
{
    public partial class SetFolderColorAction : BaseAction
    {
        /// <summary>
        /// Results are looked up by the names of its Color and FolderServerRelativeUrl properties.
        /// </summary>
        protected SetFolderColorActionData ActionData { get; set; }
        /// <summary>
        /// Set in ExecuteActionAsync and read by SetFolderColorAsync.
        /// </summary>
        private SetFolderColorExpressions folderColorExpressions;
        public SetFolderColorAction(SetFolderColorActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            this.ActionData = actionData;
        }

        protected override async Task ExecuteActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            var resultMappedToExpressions = this.GetEvaluationResultModel(evaluationResults);

            // Null is passed as the fallback color, and the check below rejects it, so an absent
            // or unmatched color stops the action here.
            this.folderColorExpressions = new SetFolderColorExpressions
            {
                Color = GetEnumFromExpression(resultMappedToExpressions[nameof(this.ActionData.Color)].EvaluationResult?.ToString(), SetFolderColorActionColors.Null),
                FolderServerRelativeUrl = resultMappedToExpressions[nameof(this.ActionData.FolderServerRelativeUrl)].EvaluationResult?.ToString()
            };
            if (this.folderColorExpressions.Color == SetFolderColorActionColors.Null)
            {
               throw new Exception($"Error: Invalid color {resultMappedToExpressions[nameof(this.ActionData.Color)].EvaluationResult?.ToString()}");
            }
            if (string.IsNullOrEmpty(this.folderColorExpressions.FolderServerRelativeUrl))
            {
                throw new Exception("Error: Invalid folder path");
            }
            // Failures from the request, including a missing folder or an error response, are
            // rethrown with an "Error:" prefix, keeping the original as the inner exception.
            try
            {
               await this.SetFolderColorAsync();
            }
            catch (Exception ex)
            {
                throw new Exception($"Error: {ex.Message}", ex);
            }
        }

      
        private async Task SetFolderColorAsync()
        {
            // Example: "Shared%20Documents/A" decodes to "Shared Documents/A" and then gains a
            // slash, giving "/Shared Documents/A", which both the existence check and the drive
            // URL use.
            string folderServerRelativeUrl = HttpUtility.UrlDecode(this.folderColorExpressions.FolderServerRelativeUrl);
            if (!folderServerRelativeUrl.StartsWith("/"))
            {
                folderServerRelativeUrl = $"/{folderServerRelativeUrl}";
            }
            if (!ExecutionContext.AppPrincialContext.Web.DoesFolderExists( $"{folderServerRelativeUrl}"))
            {
                 throw new Exception($"Error: {folderServerRelativeUrl} does not exist");
            }

            var nodeUrl = new Uri(UrlUtility.CombineUrl(this.ExecutionContext.WebUrl, $"/_api/v2.1/drive/root:{folderServerRelativeUrl}:/tags/invite"));
            // The tag carries the enum's numeric value, so a color whose value is 3 gives
            // "shared-color-3".
            var payLoad = Newtonsoft.Json.JsonConvert.SerializeObject(
                new odatainBody<nameInBody<string>>(
                    new nameInBody<string>($"shared-color-{(int)this.folderColorExpressions.Color}")));
            var response = await this.SendPostRequestAsync(nodeUrl, payLoad);
            // A failing status becomes an exception whose message is parsed from the response
            // body.
            if (!response.IsSuccessStatusCode)
            {
                var errorMessage = SPRestAPIExecutor.GetErrorMessageFromResponse(await response.Content.ReadAsStringAsync());
                throw new Exception(errorMessage);
            }
        }

        /// <summary>
        /// The request is disposed on return, but the response is not, so the caller can still read
        /// its content.
        /// </summary>
        private async Task<HttpResponseMessage> SendPostRequestAsync(Uri nodeUrl, string payLoad)
        {
            using (var request = new HttpRequestMessage())
            {
                request.RequestUri = nodeUrl;
                request.Method = HttpMethod.Post;
                request.Content = new StringContent(payLoad);
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json"); ;
             
                using (HttpClient client = SPHttpClientProvider.CreateSharePointAPIRequestClient(request, this.ExecutionContext.WebUrl, this.ExecutionContext.ClientContext))
                {
                    return await client.SendAsync(request);
                }
            }
        }

        private sealed class SetFolderColorExpressions
        {
            public SetFolderColorActionColors Color { get; set; }
            public string FolderServerRelativeUrl { get; set; }
        }

    }
}
