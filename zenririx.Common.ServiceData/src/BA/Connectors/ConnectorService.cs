/*
 * Wraps calls to a background service's Connector API, returning each reply as a ServiceResponse.
 * Some methods first resolve a per-tenant endpoint through BAEndpointResolver and send its API
 * key. The others build URLs from the base URL in app settings and send no API key. Each method
 * awaits exactly one ServiceConnector GET or POST, and the class keeps no state of its own.
 */
using zenririx.Common.ServiceData.BA.Apps;
using zenririx.Common.ServiceData.BA.Routing;
using zenririx.Common.ServiceData;
using System.Collections.Generic;
using System.Configuration;
using System.Threading.Tasks;
using System;
using System.Web;

namespace zenririx.Common.ServiceData.BA.Connectors
{
    public partial class ConnectorService
    {
        /// <summary>
        /// Read from app settings on every access, not cached; if the key is missing, this is null
        /// and the URLs start at "/api/...".
        /// </summary>
        private static string BaseUrl => ConfigurationManager.AppSettings["ba_backgroundservice_baseurl"];

        public static async Task<ServiceResponse<bool>> UpdateConnectorData(UpdateConnectorDataModel settings, Guid tenantId, string siteUrl)
        {
            // Resolution has to finish before the post, since both the target URL and the API key
            // come from the resolved endpoint.
            var endpoint = await BAEndpointResolver.ResolveAsync(tenantId, siteUrl);

            return await ServiceConnector.PostAsync<bool>(endpoint.BaseUrl + "/api/Connector/UpdateTenantConnector", settings, null, null, endpoint.ApiKey);
        }
        public static async Task<ServiceResponse<List<string>>> GetRequiredConnectors(Guid solutionId, string webUrl, Guid tenantId)
        {
            var endpoint = await BAEndpointResolver.ResolveAsync(tenantId, webUrl);

        // A POST with a null body, so both ids travel only in the query string; GUID text is hex
        // digits and hyphens, which UrlEncode leaves unchanged.
        return await ServiceConnector.PostAsync<List<string>>($"{endpoint.BaseUrl}/api/Connector/GetSolutionRequiredConnectors?solutionId={HttpUtility.UrlEncode(solutionId.ToString())}&tenantId={HttpUtility.UrlEncode(tenantId.ToString())}", null, null, null, endpoint.ApiKey);
    }
    public static async Task<ServiceResponse<List<GetConnectorDataModel>>> GetTenantConnectorsData(Guid tenantId)
        {
            // Same route as GetBackgroundConnectorsData, but it targets the configured base URL
            // and sends no API key.
            return await ServiceConnector.GetAsync<List<GetConnectorDataModel>>($"{BaseUrl}/api/Connector/GetTenantConnectorsList?tenantId={tenantId}");
        }
        public static async Task<ServiceResponse<List<GetConnectorDataModel>>> GetBackgroundConnectorsData(Guid tenantId, string siteUrl)
        {
            var endpoint = await BAEndpointResolver.ResolveAsync(tenantId, siteUrl);

            // apiKey is passed by name, so the other optional arguments keep their defaults.
            return await ServiceConnector.GetAsync<List<GetConnectorDataModel>>($"{endpoint.BaseUrl}/api/Connector/GetTenantConnectorsList?tenantId={tenantId}", apiKey: endpoint.ApiKey);
        }
        public static async Task<ServiceResponse<List<GetConnectorAccessData>>> GetConnectorsAccessData()
        {
            return await ServiceConnector.GetAsync<List<GetConnectorAccessData>>($"{BaseUrl}/api/Connector/GetConnectorsAccessData");
        }
        public static async Task<ServiceResponse<List<GetAppAccessData>>> GetAppsAccessData()
        {
            return await ServiceConnector.GetAsync<List<GetAppAccessData>>($"{BaseUrl}/api/Connector/GetAppsAccessData");
        }
        public static async Task<ServiceResponse<bool>> ApproveAppPermissions(ApproveAppModel model, Guid tenantId, string siteUrl)
        {
            var endpoint = await BAEndpointResolver.ResolveAsync(tenantId, siteUrl);
            return await ServiceConnector.PostAsync<bool>(endpoint.BaseUrl + "/api/Connector/ApproveAppPermissions", model, null, null, endpoint.ApiKey);
        }
        public static async Task<ServiceResponse<bool>> CheckConnectorTrust(string tenantUrl, string connectorInternalName, Guid tenantId, string solutionId = null)
        {
            // Goes to the configured base URL, not to a resolved tenant endpoint.
            return await ServiceConnector.GetAsync<bool>($"{BaseUrl}/api/Connector/CheckConnectorTrust?tenantUrl={HttpUtility.UrlPathEncode(tenantUrl)}&connectorInternalName={connectorInternalName}&tenantId={HttpUtility.UrlEncode(tenantId.ToString())}");
        }
        public static async Task<ServiceResponse<bool>> UpdateConnectorSettings(UpdateConnectorSettingsModel settings)
        {
            // Every optional argument is null here, so the post carries no API key.
            return await ServiceConnector.PostAsync<bool>(BaseUrl + "/api/Connector/UpdateConnectorSettings", settings, null, null, null);
        }
    }
}
