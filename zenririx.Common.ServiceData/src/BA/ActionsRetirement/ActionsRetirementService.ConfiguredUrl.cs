/*
 * Calls a remote API to check and to run the retirement migration of actions, building each
 * request from a root URL read from the application settings on every call. Both methods return
 * the service response wrapping a list of per-item results.
 */
namespace zenririx.Common.ServiceData.BA.ActionsRetirement
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Configuration;
    using System.Web;

    public static partial class ActionsRetirementService
    {
        /// <summary>
        /// A missing key gives null, which interpolation turns into an empty string, so the request
        /// URL would begin with the path alone.
        /// </summary>
        private static string GetApiRootUrl() => ConfigurationManager.AppSettings["api_staging_apprenda_url"];

        public static async Task<ServiceResponse<List<ActionRetirementResultDTO>>> CheckActionsRetirement(Guid solutionId, string webUrl)
        {
            // The web URL is encoded because it travels as a query value; the Guid prints in its
            // default hyphenated form.
            string url = $"{GetApiRootUrl()}/CheckMigrateActionsRetirment?solutionId={solutionId}&webUrl={HttpUtility.UrlEncode(webUrl)}";
            return await ServiceConnector.GetAsync<List<ActionRetirementResultDTO>>(url);
        }

        public static async Task<ServiceResponse<List<ActionRetirementResultDTO>>> MigrateActionsRetirement(ActionsRetirementMigrationModel model)
        {
            return await ServiceConnector.PostAsync<List<ActionRetirementResultDTO>>(GetApiRootUrl() + "/MigrateActionsRetirement", model);
        }
    }
}
