/*
 * Checks and migrates retired actions for a solution through a remote API. Both methods first
 * resolve the base URL and API key for the tenant and web URL. They then send the request through
 * ServiceConnector and return its ServiceResponse unchanged, with a list holding one result per
 * key.
 */
using zenririx.Common.ServiceData.BA.Routing;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;

namespace zenririx.Common.ServiceData.BA.ActionsRetirement
{
    public static partial class ActionsRetirementService
    {
        public static async Task<ServiceResponse<List<ActionRetirementResultDTO>>> CheckActionsRetirement(Guid solutionId, string webUrl, Guid tenantId)
        {
            BAEndpoint baEndpoint = await BAEndpointResolver.ResolveAsync(tenantId, webUrl);
            // The web URL is URL-encoded as a query value, so characters such as & or ? in it
            // don't split the query string. The path is appended to BaseUrl directly, so BaseUrl
            // must end with a slash.
            var result = await ServiceConnector.GetAsync<List<ActionRetirementResultDTO>>($"{baEndpoint.BaseUrl}skb_api/action_retirement/{solutionId}?envUrl={HttpUtility.UrlEncode(webUrl)}", baEndpoint.ApiKey);
            return result;
        }

        public static async Task<ServiceResponse<List<ActionRetirementResultDTO>>> MigrateActionsRetirement(ActionsRetirementMigrationModel model, Guid tenantId, string webUrl)
        {
            BAEndpoint baEndpoint = await BAEndpointResolver.ResolveAsync(tenantId, webUrl);
            string resourceUrl = baEndpoint.BaseUrl + "skb_api/action_retirement/migrate";
            // The migration model is sent as the POST body.
            ServiceResponse<List<ActionRetirementResultDTO>> result = await ServiceConnector.PostAsync<List<ActionRetirementResultDTO>>(resourceUrl, model, null, null, baEndpoint.ApiKey);
            return result;
        }
    }
}
