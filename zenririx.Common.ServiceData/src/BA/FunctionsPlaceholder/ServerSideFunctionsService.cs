using System;
using System.Threading.Tasks;
using zenririx.Common.ServiceData.BA.Routing;

namespace zenririx.Common.ServiceData.BA.FunctionsPlaceholder
{
    /// <summary>
    /// Service for evaluating server-side functions through the BA service.
    /// Resolves the BA service endpoint and posts the request to it.
    /// </summary>
    public static partial class ServerSideFunctionsService
    {
        #region Public methods

        /// <summary>
        /// Evaluates a server-side function by sending the request to the resolved BA service endpoint.
        /// </summary>
        /// <param name="model">The function model containing function schema and secure data</param>
        /// <param name="tenantId">The tenant ID passed to the endpoint resolution</param>
        /// <param name="siteUrl">The site URL passed to the endpoint resolution</param>
        /// <returns>Service response containing the function evaluation result</returns>
        public static async Task<ServiceResponse<object>> EvaluateFunction(ServerSideFunctionModel model, Guid tenantId, string siteUrl)
        {
            // Resolve the BA service endpoint for this tenant and site
            BAEndpoint baEndpoint = await BAEndpointResolver.ResolveAsync(tenantId, siteUrl);

            // Construct the full URL for the functions evaluate endpoint
            var url = $"{baEndpoint.BaseUrl}/api/BA/Functions/evaluate";

            // Make the POST request to the BA service with API key for authentication
            var result = await ServiceConnector.PostAsync<object>(url, model, apiKey: baEndpoint.ApiKey);
            // The untyped object payload is passed through unchanged for the caller to interpret.
            // There is no try/catch, so exceptions from endpoint resolution or the POST reach the
            // caller.
            return result;
        }

        #endregion
    }
}
