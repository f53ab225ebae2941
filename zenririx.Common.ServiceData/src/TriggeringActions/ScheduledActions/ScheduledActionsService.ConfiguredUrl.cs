/*
 * Wraps the CRM web API's scheduled-action endpoints as static async calls. Each call builds a URL
 * from the configured base address and hands it to ServiceConnector. Reads use GET, with IDs,
 * paging values or encoded URLs in the query string. Changes use POST, with either a full
 * ScheduledActionDTO or a ScheduledActionReferenceDTO carrying only the action and solution IDs.
 * Apart from that base address, no state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using zenririx.Common.ServiceData.BA.ScheduledActions;

namespace zenririx.Common.ServiceData.TriggeringActions.ScheduledActions
{
    public static partial class ScheduledActionsService
    {
        /// <summary>
        /// Looked up from appSettings on every access rather than stored. A missing key gives null,
        /// which concatenation and interpolation turn into an empty prefix, leaving a path with no
        /// host.
        /// </summary>
        private static string CrmWebApiUrl => ConfigurationManager.AppSettings["CrmWebApiUrl"];

        public static async Task<ServiceResponse<List<ScheduledActionDTO>>> GetScheduledActions(Guid solutionId, string listUrl, string webUrl)
        {
            // webUrl is always added, URL-encoded. listUrl is appended only when it is non-empty.
            // For example, a null listUrl and a webUrl of "a b/c" give "?webUrl=a+b%2fc" with no
            // listUrl parameter.
            var requestUrl = $"{CrmWebApiUrl}/bm/forms/solution/{solutionId}/scheduledActions" +
                $"?webUrl={HttpUtility.UrlEncode(webUrl)}" +
                (string.IsNullOrEmpty(listUrl) ? string.Empty : $"&listUrl={HttpUtility.UrlEncode(listUrl)}");

            return await ServiceConnector.GetAsync<List<ScheduledActionDTO>>(requestUrl);
        }

        public static async Task<ServiceResponse<Guid>> RunScheduledAction(ScheduledActionDTO scheduledActionDTO)
        {
            // Sends the whole DTO; the Guid in the response is whatever the run endpoint returns.
            return await ServiceConnector.PostAsync<Guid>(CrmWebApiUrl + "/bm/forms/scheduledAction/run", scheduledActionDTO);
        }

        public static async Task<ServiceResponse<ScheduledActionDTO>> UpdateScheduledAction(ScheduledActionDTO scheduledActionDTO)
        {
            return await ServiceConnector.PostAsync<ScheduledActionDTO>(CrmWebApiUrl + "/bm/forms/scheduledAction/update", scheduledActionDTO);
        }

        public static async Task<ServiceResponse<ScheduledActionDTO>> CreateScheduledAction(ScheduledActionDTO scheduledActionDTO)
        {
            return await ServiceConnector.PostAsync<ScheduledActionDTO>(CrmWebApiUrl + "/bm/forms/scheduledAction/create", scheduledActionDTO);
        }

        public static async Task<ServiceResponse<bool>> DisableScheduledAction(Guid id, Guid solutionId)
        {
            // Disable, delete and reactivate post only the action Id and its SolutionId rather
            // than the full DTO.
            return await ServiceConnector.PostAsync<bool>(
                CrmWebApiUrl + "/bm/forms/scheduledAction/disable",
                new ScheduledActionReferenceDTO { Id = id, SolutionId = solutionId }
            );
        }

        public static async Task<ServiceResponse<bool>> DeleteScheduledAction(Guid id, Guid solutionId)
        {
            return await ServiceConnector.PostAsync<bool>(
                CrmWebApiUrl + "/bm/forms/scheduledAction/delete",
                new ScheduledActionReferenceDTO { Id = id, SolutionId = solutionId }
            );
        }

        public static async Task<ServiceResponse<List<ScheduledActionHistoryModel>>> LoadHistory(Guid id, int index, int perPage)
        {
            // Guids and ints format to URL-safe text, so no encoding is needed here. index and
            // perPage pass through unchecked, leaving their ranges to the service.
            return await ServiceConnector.GetAsync<List<ScheduledActionHistoryModel>>(
                $"{CrmWebApiUrl}/bm/forms/scheduledAction/history?id={id}&index={index}&perPage={perPage}"
            );
        }

        public static async Task<HttpResponseMessage> ExportHistory(Guid id)
        {
            // Returns the raw HTTP response instead of a ServiceResponse wrapper, so the caller
            // reads the exported file content and status itself.
            return await ServiceConnector.GetFileAsync<HttpResponseMessage>($"{CrmWebApiUrl}/bm/forms/scheduledAction/history/export?id={id}");
        }

        public static async Task<ServiceResponse<ScheduledActionDTO>> GetScheduledAction(Guid actionId)
        {
            return await GetScheduledActionTask(actionId);
        }

        public static Task<ServiceResponse<ScheduledActionDTO>> GetScheduledActionTask(Guid actionId)
        {
            // Returns the connector's task without awaiting it, so a caller can hold it and await
            // it later, for example together with other tasks.
            return ServiceConnector.GetAsync<ScheduledActionDTO>($"{CrmWebApiUrl}/bm/forms/scheduledAction/get?id={actionId}");
        }

        public static async Task<ServiceResponse<int>> GetHistoryLogsCount(Guid id)
        {
            return await ServiceConnector.GetAsync<int>($"{CrmWebApiUrl}/bm/forms/scheduledAction/history/logsCount?id={id}");
        }

        public static async Task<ServiceResponse<bool>> ReactivateScheduledAction(Guid id, Guid solutionId)
        {
            return await ServiceConnector.PostAsync<bool>(
                CrmWebApiUrl + "/bm/forms/scheduledAction/reactivate",
                new ScheduledActionReferenceDTO { Id = id, SolutionId = solutionId }
            );
        }

        public static async Task<ServiceResponse<Guid>> RunScheduledActionOnDeployment(ScheduledActionReferenceDTO model)
        {
            return await ServiceConnector.PostAsync<Guid>(CrmWebApiUrl + "/bm/forms/scheduledAction/runOnDeployment", model);
        }

        public static async Task<ServiceResponse<int>> GetRunStatusScheduledActionOnDeployment(ScheduledActionReferenceDTO model)
        {
            // Posts the same reference model as RunScheduledActionOnDeployment. The meaning of the
            // int status is defined by the service.
            return await ServiceConnector.PostAsync<int>(CrmWebApiUrl + "/bm/forms/scheduledAction/runStatusOnDeployment", model);
        }
    }
}
