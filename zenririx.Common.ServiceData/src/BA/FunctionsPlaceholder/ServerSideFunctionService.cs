/*
 * Sends a function to a remote service to be evaluated on the server. ServerSideFunctionModel
 * pairs the function schema with identifying data: solution, site, tenant, user and a sign value.
 * EvaluateFunction posts that model to a fixed path under the base URL and returns the untyped
 * response.
 */
using System;
using System.Configuration;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;

namespace zenririx.Common.ServiceData.BA.FunctionsPlaceholder
{
    public class ServerSideEvaluationSecureData
    {
        public ServerSideEvaluationSecureData()
        {

        }
        public string SolutionId { get; set; }
        public string SiteUrl { get; set; }
        public string TenantId { get; set; }
        public string Sign { get; set; }
        public string UserId { get; set; }
    }

    public class ServerSideFunctionModel
    {
        public ServerSideFunctionModel()
        {
        }

        public ServerSideEvaluationSecureData Data { get; set; }
        public FunctionSchema Function { get; set; }
    }

    public static partial class ServerSideFunctionsService
    {
        #region Properties
        /// <summary>
        /// Read from app settings each time the property is used, so no value is cached in this
        /// class.
        /// </summary>
        private static string BaseUrl => ConfigurationManager.AppSettings["SkWCFServicesBaseURL"];
        #endregion

        #region Method
        public static async Task<ServiceResponse<object>> EvaluateFunction(ServerSideFunctionModel model)
        {
            // The path is appended by plain concatenation, so the configured base URL should not
            // end with a slash.
            return await ServiceConnector.PostAsync<object>(BaseUrl + "/ServerSideFunctionService/EvaluateFunction", model);
        }
        #endregion
    }
}
