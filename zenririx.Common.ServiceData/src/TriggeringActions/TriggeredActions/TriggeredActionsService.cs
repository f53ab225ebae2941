/*
 * Wraps the remote triggered-actions API. Each method first resolves the tenant's endpoint and API
 * key from the tenant id and web URL. It then sends one GET or POST to a route under
 * /api/triggered-actions and returns the connector's result unchanged. The class is static and
 * keeps no state between calls, and each call resolves its endpoint again, so calls need no
 * particular order. Listing, create and update, loop checks, status commands, history paging and
 * export, error lists and the HTTP trigger data each use their own route.
 */
using zenririx.Common.ServiceData.BA;
using zenririx.Common.ServiceData.BA.Routing;
using zenririx.Common.ServiceData.BA.TriggeredActions;
using zenririx.Common.ServiceData.Calculations;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;

namespace zenririx.Common.ServiceData.TriggeringActions.TriggeredActions
{
    public static partial class TriggeredActionsService
    {
        #region GetTriggeredActions
        /// <summary>
        /// webUrl is always URL-encoded into the query. listUrl is added as a second parameter only
        /// when it is non-empty, so a null or empty listUrl leaves the query as just webUrl. For
        /// example, listUrl "Lists/My Tasks" is sent as "&amp;listUrl=Lists%2fMy+Tasks", because
        /// HttpUtility.UrlEncode writes spaces as '+' and uses lowercase hex.
        /// </summary>
        public static async Task<ServiceResponse<List<TriggeredActionDTO>>> GetTriggeredActions(Guid solutionId, string listUrl, string webUrl, Guid tenantId)
        {
            // The endpoint is resolved from both the tenant and the web URL, so the same tenant
            // may be routed differently for different webUrl values.
            var baEndpoint = await BAEndpointResolver.ResolveAsync(tenantId, webUrl);

            return await ServiceConnector.GetAsync<List<TriggeredActionDTO>>(
                $"{baEndpoint.BaseUrl}/api/triggered-actions/{solutionId}/list?webUrl={HttpUtility.UrlEncode(webUrl)}" +
                (string.IsNullOrEmpty(listUrl) ? string.Empty : $"&listUrl={HttpUtility.UrlEncode(listUrl)}"),
                baEndpoint.ApiKey);
        }
        #endregion

        #region UpdateTriggeredAction
        /// <summary>
        /// Sends the same request as CreateTriggeredAction: the same route, the same full DTO body
        /// and the same result type.
        /// </summary>
        public static async Task<ServiceResponse<TriggeredActionDTO>> UpdateTriggeredAction(TriggeredActionDTO triggeredActionDTO, Guid tenantId, string webUrl)
        {
            var baEndpoint = await BAEndpointResolver.ResolveAsync(tenantId, webUrl);

			return await ServiceConnector.PostAsync<TriggeredActionDTO>(
				$"{baEndpoint.BaseUrl}/api/triggered-actions", triggeredActionDTO, apiKey: baEndpoint.ApiKey);
		}
        #endregion

        #region CreateTriggeredAction
        public static async Task<ServiceResponse<TriggeredActionDTO>> CreateTriggeredAction(TriggeredActionDTO triggeredActionDTO, Guid tenantId, string webUrl)
        {
            var baEndpoint = await BAEndpointResolver.ResolveAsync(tenantId, webUrl);

            return await ServiceConnector.PostAsync<TriggeredActionDTO>(
                $"{baEndpoint.BaseUrl}/api/triggered-actions", triggeredActionDTO, apiKey: baEndpoint.ApiKey);
        }
        #endregion

        #region VerifyLoopsForTriggeredAction
        /// <summary>
        /// Sends the whole DTO to the loop-check route rather than an id, so an action that has not
        /// been saved can still be checked. The server's verdict comes back as a
        /// LoopVerificationModel.
        /// </summary>
        public static async Task<ServiceResponse<LoopVerificationModel>> VerifyLoopsForTriggeredAction(
            TriggeredActionDTO triggeredActionDTO,
            Guid tenantId,
            string webUrl)
        {
            var baEndpoint = await BAEndpointResolver.ResolveAsync(tenantId, webUrl);

            string url = $"{baEndpoint.BaseUrl}/api/triggered-actions/loop-check";

            return await ServiceConnector.PostAsync<LoopVerificationModel>(
            url,
            triggeredActionDTO,
            apiKey: baEndpoint.ApiKey);
        }
        #endregion

        #region DeleteTriggeredAction
        /// <summary>
        /// Delete, reactivate and disable all send only the id and solution id, wrapped in a
        /// TriggeredActionReferenceDTO. Each returns the server's bool. webUrl defaults to null and
        /// is passed to the resolver as it is.
        /// </summary>
        public static async Task<ServiceResponse<bool>> DeleteTriggeredAction(int id, Guid solutionId, Guid tenantId, string webUrl = null)
        {
            var baEndpoint = await BAEndpointResolver.ResolveAsync(tenantId, webUrl);

            return await ServiceConnector.PostAsync<bool>(
                $"{baEndpoint.BaseUrl}/api/triggered-actions/delete", new TriggeredActionReferenceDTO { Id = id, SolutionId = solutionId },
                apiKey: baEndpoint.ApiKey);
        }
        #endregion

        #region LoadHistory
        /// <summary>
        /// id, index, perPage and timeZoneId are placed in the path as given, with no range checks
        /// and no encoding. An index of 2 with perPage 20 therefore becomes
        /// ".../history/{id}/2/20/{timeZoneId}".
        /// </summary>
        public static async Task<ServiceResponse<List<TriggeredActionHistoryModel>>> LoadHistory(
            int id, int index, int perPage, string timeZoneId, Guid tenantId, string webUrl = null)
        {
            var baEndpoint = await BAEndpointResolver.ResolveAsync(tenantId, webUrl);

            return await ServiceConnector.GetAsync<List<TriggeredActionHistoryModel>>(
                $"{baEndpoint.BaseUrl}/api/triggered-actions/history/{id}/{index}/{perPage}/{timeZoneId}",
                baEndpoint.ApiKey);
        }
        #endregion

        #region ExportHistory
        /// <summary>
        /// Returns the raw HttpResponseMessage from GetFileAsync instead of a ServiceResponse, so
        /// the caller must read the export's status and body itself. timeZoneId goes into the query
        /// without encoding.
        /// </summary>
        public static async Task<HttpResponseMessage> ExportHistory(int id, string timeZoneId, Guid tenantId, string webUrl = null)
        {
            var baEndpoint = await BAEndpointResolver.ResolveAsync(tenantId, webUrl);

            return await ServiceConnector.GetFileAsync<HttpResponseMessage>(
                $"{baEndpoint.BaseUrl}/api/triggered-actions/history/{id}/export?timeZoneId={timeZoneId}",
                apiKey: baEndpoint.ApiKey);
        }
        #endregion

        #region GetHistoryLogsCount
        /// <summary>
        /// Asks the server for the number of history entries for this action; this is the total
        /// that LoadHistory pages through.
        /// </summary>
        public static async Task<ServiceResponse<int>> GetHistoryLogsCount(int id, Guid tenantId, string webUrl = null)
        {
            var baEndpoint = await BAEndpointResolver.ResolveAsync(tenantId, webUrl);

            return await ServiceConnector.GetAsync<int>(
                $"{baEndpoint.BaseUrl}/api/triggered-actions/history/{id}/count",
                baEndpoint.ApiKey);
        }
        #endregion

        #region ReactivateTriggeredAction
        public static async Task<ServiceResponse<bool>> ReactivateTriggeredAction(int id, Guid solutionId, Guid tenantId, string webUrl = null)
        {
            var baEndpoint = await BAEndpointResolver.ResolveAsync(tenantId, webUrl);

            return await ServiceConnector.PostAsync<bool>(
                $"{baEndpoint.BaseUrl}/api/triggered-actions/reactivate", new TriggeredActionReferenceDTO { Id = id, SolutionId = solutionId },
                apiKey: baEndpoint.ApiKey);
        }
        #endregion

        #region DisableTriggeredAction
        public static async Task<ServiceResponse<bool>> DisableTriggeredAction(int id,
            Guid solutionId,
            Guid tenantId,
            string webUrl = null)
        {
            var baEndpoint = await BAEndpointResolver.ResolveAsync(tenantId, webUrl);

            return await ServiceConnector.PostAsync<bool>(
                $"{baEndpoint.BaseUrl}/api/triggered-actions/disable", new TriggeredActionReferenceDTO { Id = id, SolutionId = solutionId },
                apiKey: baEndpoint.ApiKey);
        }
        #endregion

        #region GetUserErrors
        /// <summary>
        /// index is nullable. When it is null, string interpolation writes nothing, so the query
        /// ends in "?index=" with an empty value.
        /// </summary>
        public static async Task<ServiceResponse<List<ErrorModel>>> GetUserErrors(int id, int? index, Guid tenantId, string webUrl = null)
        {
            var baEndpoint = await BAEndpointResolver.ResolveAsync(tenantId, webUrl);

            return await ServiceConnector.GetAsync<List<ErrorModel>>(
                $"{baEndpoint.BaseUrl}/api/triggered-actions/errors/{id}?index={index}",
                baEndpoint.ApiKey);
        }
        #endregion

        #region DeleteErrorById
        /// <summary>
        /// Unlike the other state-changing calls, this deletion is sent as a GET to the error's
        /// delete route.
        /// </summary>
        public static async Task<ServiceResponse<bool>> DeleteErrorById(int id, Guid tenantId, string webUrl = null)
        {
            var baEndpoint = await BAEndpointResolver.ResolveAsync(tenantId, webUrl);

            return await ServiceConnector.GetAsync<bool>(
                $"{baEndpoint.BaseUrl}/api/triggered-actions/error/{id}/delete",
                baEndpoint.ApiKey);
        }
        #endregion

        #region GetTriggerData
        /// <summary>
        /// Addresses the trigger by a Guid reference id instead of the int id used by the history
        /// and error methods.
        /// </summary>
        public static async Task<ServiceResponse<TriggeredActionHttpTriggerModel>> GetTriggerData(Guid referenceId, Guid tenantId, string webUrl = null)
        {
            var baEndpoint = await BAEndpointResolver.ResolveAsync(tenantId, webUrl);

            return await ServiceConnector.GetAsync<TriggeredActionHttpTriggerModel>(
                $"{baEndpoint.BaseUrl}/api/triggered-actions/dataflow/{referenceId}",
                baEndpoint.ApiKey);
        }
        #endregion

        #region RenewTriggerKey
        /// <summary>
        /// Uses a GET to the renewkey route and returns the same model as GetTriggerData, which
        /// reflects the trigger after its key is renewed.
        /// </summary>
        public static async Task<ServiceResponse<TriggeredActionHttpTriggerModel>> RenewTriggerKey(Guid referenceId, Guid tenantId, string webUrl = null)
        {
            var baEndpoint = await BAEndpointResolver.ResolveAsync(tenantId, webUrl);

            return await ServiceConnector.GetAsync<TriggeredActionHttpTriggerModel>(
                $"{baEndpoint.BaseUrl}/api/triggered-actions/dataflow/{referenceId}/renewkey",
                baEndpoint.ApiKey);
        }
        #endregion
    }
}
