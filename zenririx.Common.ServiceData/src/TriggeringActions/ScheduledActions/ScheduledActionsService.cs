/*
 * Wraps the remote scheduled-action API, reached over HTTP, in static calls that list, read,
 * create, update, run, disable, reactivate and delete scheduled actions and read their run
 * history. Every method first awaits BAEndpointResolver.ResolveAsync with the tenant and web URL,
 * then builds the request URL from the returned BaseUrl and sends it through ServiceConnector with
 * the returned ApiKey. The endpoint is resolved again on every call; nothing is stored between
 * calls. Results come back wrapped in ServiceResponse, except the history export, which returns
 * the raw HTTP response.
 */
using zenririx.Common.ServiceData.BA.Routing;
using zenririx.Common.ServiceData.BA.ScheduledActions;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;

namespace zenririx.Common.ServiceData.TriggeringActions.ScheduledActions
{
    public static partial class ScheduledActionsService
    {
        /// <summary>
        /// Builds a GET query in which webUrl is always sent, URL-encoded, as webAppUrl, while
        /// listUrl is appended only when it is non-empty. For example, a null or empty listUrl
        /// yields "...GetScheduledActions?solutionId={guid}&amp;webAppUrl={encoded webUrl}" with no
        /// listUrl parameter at all. The Guid is inserted unencoded because its text form holds
        /// only hex digits and hyphens.
        /// </summary>
        public static async Task<ServiceResponse<List<ScheduledActionDTO>>> GetScheduledActions(Guid solutionId, string listUrl, string webUrl, Guid tenantId)
        {
            var baEndpoint = await BAEndpointResolver.ResolveAsync(tenantId, webUrl);
            return await ServiceConnector.GetAsync<List<ScheduledActionDTO>>($"{baEndpoint.BaseUrl}" 
               + $"/api/RunningActions/GetScheduledActions?solutionId={solutionId.ToString()}" 
               + $"&webAppUrl={HttpUtility.UrlEncode(webUrl)}{(string.IsNullOrEmpty(listUrl) ? String.Empty : "&listUrl=" + HttpUtility.UrlEncode(listUrl)) }", baEndpoint.ApiKey);
        }

        /// <summary>
        /// Posts the whole DTO and returns the Guid that the service sends back.
        /// </summary>
        public static async Task<ServiceResponse<Guid>> RunScheduledAction(ScheduledActionDTO scheduledActionDTO, Guid tenantId, string webUrl)
        {
            var baEndpoint = await BAEndpointResolver.ResolveAsync(tenantId, webUrl);
            return await ServiceConnector.PostAsync<Guid>($"{baEndpoint.BaseUrl}/api/RunningActions/RunScheduledAction", scheduledActionDTO, apiKey: baEndpoint.ApiKey);
        }

        /// <summary>
        /// Update and create post the same DTO shape to different routes, and each returns the DTO
        /// that the service sends back.
        /// </summary>
        public static async Task<ServiceResponse<ScheduledActionDTO>> UpdateScheduledAction(ScheduledActionDTO scheduledActionDTO, Guid tenantId, string webUrl)
        {
            var baEndpoint = await BAEndpointResolver.ResolveAsync(tenantId, webUrl);
            return await ServiceConnector.PostAsync<ScheduledActionDTO>($"{baEndpoint.BaseUrl}/api/RunningActions/UpdateScheduledAction", scheduledActionDTO, apiKey: baEndpoint.ApiKey);
        }

        public static async Task<ServiceResponse<ScheduledActionDTO>> CreateScheduledAction(ScheduledActionDTO scheduledActionDTO, Guid tenantId, string webUrl)
        {
            var baEndpoint = await BAEndpointResolver.ResolveAsync(tenantId, webUrl);
            return await ServiceConnector.PostAsync<ScheduledActionDTO>($"{baEndpoint.BaseUrl}/api/RunningActions/CreateScheduledAction", scheduledActionDTO, apiKey: baEndpoint.ApiKey);
        }

        /// <summary>
        /// Disable, delete and reactivate send only the identifying pair, packed into a
        /// ScheduledActionReferenceDTO, rather than the full action. webUrl defaults to null and is
        /// passed to the resolver as it is.
        /// </summary>
        public static async Task<ServiceResponse<bool>> DisableScheduledAction(Guid id, Guid solutionId, Guid tenantId, string webUrl = null)
        {
            var baEndpoint = await BAEndpointResolver.ResolveAsync(tenantId, webUrl);
            return await ServiceConnector.PostAsync<bool>($"{baEndpoint.BaseUrl}/api/RunningActions/DisableScheduledAction", new ScheduledActionReferenceDTO { Id = id, SolutionId = solutionId }, apiKey: baEndpoint.ApiKey);
        }

        public static async Task<ServiceResponse<bool>> DeleteScheduledAction(Guid id, Guid solutionId, Guid tenantId, string webUrl = null)
        {
            var baEndpoint = await BAEndpointResolver.ResolveAsync(tenantId, webUrl);
            return await ServiceConnector.PostAsync<bool>($"{baEndpoint.BaseUrl}/api/RunningActions/DeleteScheduledAction", new ScheduledActionReferenceDTO { Id = id, SolutionId = solutionId }, apiKey: baEndpoint.ApiKey);
        }

        /// <summary>
        /// index and perPage go into the query string unchanged, with no range check here, so
        /// paging rules are whatever the service enforces. GetHistoryLogsCount can be used to work
        /// out how many pages there are.
        /// </summary>
        public static async Task<ServiceResponse<List<ScheduledActionHistoryModel>>> LoadHistory(Guid id, int index, int perPage, Guid tenantId, string webUrl = null)
        {
            var baEndpoint = await BAEndpointResolver.ResolveAsync(tenantId, webUrl);
            return await ServiceConnector.GetAsync<List<ScheduledActionHistoryModel>>($"{baEndpoint.BaseUrl}/api/RunningActions/GetScheduledActionHistoryByReference?id={id}&index={index}&perPage={perPage}", baEndpoint.ApiKey);
        }

        /// <summary>
        /// Uses GetFileAsync and returns the HttpResponseMessage itself instead of a
        /// ServiceResponse, so the caller reads the exported content and status directly from it.
        /// </summary>
        public static async Task<HttpResponseMessage> ExportHistory(Guid id, Guid tenantId, string webUrl = null)
        {
            var baEndpoint = await BAEndpointResolver.ResolveAsync(tenantId, webUrl);
            return await ServiceConnector.GetFileAsync<HttpResponseMessage>($"{baEndpoint.BaseUrl}/api/RunningActions/ExportHistory?id={id}", apiKey: baEndpoint.ApiKey);
        }

        public static async Task<ServiceResponse<ScheduledActionDTO>> GetScheduledAction(Guid actionId, Guid tenantId, string webUrl = null)
        {
            var baEndpoint = await BAEndpointResolver.ResolveAsync(tenantId, webUrl);
            return await ServiceConnector.GetAsync<ScheduledActionDTO>($"{baEndpoint.BaseUrl}/api/RunningActions/GetScheduledAction?actionId={actionId}", baEndpoint.ApiKey);
        }

        /// <summary>
        /// Sends exactly the same GetScheduledAction request as GetScheduledAction above and
        /// returns the same type.
        /// </summary>
        public static async Task<ServiceResponse<ScheduledActionDTO>> GetScheduledActionTask(Guid actionId, Guid tenantId, string webUrl = null)
        {
            var baEndpoint = await BAEndpointResolver.ResolveAsync(tenantId, webUrl);
            return await ServiceConnector.GetAsync<ScheduledActionDTO>($"{baEndpoint.BaseUrl}/api/RunningActions/GetScheduledAction?actionId={actionId}", baEndpoint.ApiKey);
        }

        /// <summary>
        /// Returns the number of history entries for the given id, which pairs with the paged
        /// LoadHistory call.
        /// </summary>
        public static async Task<ServiceResponse<int>> GetHistoryLogsCount(Guid id, Guid tenantId, string webUrl = null)
        {
            var baEndpoint = await BAEndpointResolver.ResolveAsync(tenantId, webUrl);
            return await ServiceConnector.GetAsync<int>($"{baEndpoint.BaseUrl}/api/RunningActions/GetHistoryLogsCount?id={id}", baEndpoint.ApiKey);
        }

        public static async Task<ServiceResponse<bool>> ReactivateScheduledAction(Guid id, Guid solutionId, Guid tenantId, string webUrl = null)
        {
            var baEndpoint = await BAEndpointResolver.ResolveAsync(tenantId, webUrl);
            return await ServiceConnector.PostAsync<bool>($"{baEndpoint.BaseUrl}/api/RunningActions/ReactivateScheduledAction", new ScheduledActionReferenceDTO { Id = id, SolutionId = solutionId }, apiKey: baEndpoint.ApiKey);
        }

        /// <summary>
        /// Posts the reference model and returns the Guid that the service sends back. The status
        /// call below uses the same model shape.
        /// </summary>
        public static async Task<ServiceResponse<Guid>> RunScheduledActionOnDeployment(ScheduledActionReferenceDTO model, Guid tenantId, string webUrl = null)
        {
            var baEndpoint = await BAEndpointResolver.ResolveAsync(tenantId, webUrl);
            return await ServiceConnector.PostAsync<Guid>($"{baEndpoint.BaseUrl}/api/RunningActions/runScheduledActionOnDeployment", model, apiKey: baEndpoint.ApiKey);
        }

        /// <summary>
        /// Uses POST rather than GET because the reference model goes in the request body, and the
        /// status comes back as an int.
        /// </summary>
        public static async Task<ServiceResponse<int>> GetRunStatusScheduledActionOnDeployment(ScheduledActionReferenceDTO model, Guid tenantId, string webUrl = null)
        {
            var baEndpoint = await BAEndpointResolver.ResolveAsync(tenantId, webUrl);
            return await ServiceConnector.PostAsync<int>($"{baEndpoint.BaseUrl}/api/RunningActions/GetRunStatusScheduledActionOnDeployment", model, apiKey: baEndpoint.ApiKey);
        }
    }
}
