/*
 * Fetches the detailed maintenance report for a solution and web from the BA service. It resolves
 * the endpoint first, then sends a GET with that endpoint's API key.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using zenririx.Common.ServiceData.BA.Routing;

namespace zenririx.Common.ServiceData.BA.Maintenance
{
    public static partial class BAMaintenanceService
    {
        #region Public methods

        public static async Task<ServiceResponse<MaintenanceAllConfigurationsDTO>> GetConfigurations(Guid solutionId, string webUrl, Guid tenantId)
        {
            var baEndpoint = await BAEndpointResolver.ResolveAsync(tenantId, webUrl);
            // webUrl is URL-encoded because it is passed as a query value; solutionId is a Guid
            // and needs no encoding.
            var url = $"{baEndpoint.BaseUrl}/api/BA/Maintenance/configurations?solutionId={solutionId}&webUrl={HttpUtility.UrlEncode(webUrl)}";

            var result = await ServiceConnector.GetAsync<MaintenanceAllConfigurationsDTO>(url, baEndpoint.ApiKey);
            return result;
        }

        #endregion
    }
}
