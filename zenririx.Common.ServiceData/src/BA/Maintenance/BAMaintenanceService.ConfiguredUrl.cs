/*
 * Fetches all maintenance configurations for one solution and web from the remote BA service,
 * building the request URL from the configured base address.
 */
using zenririx.Common.ServiceData.Calculations;
using zenririx.Common.ServiceData.Calculations.Aggregations;
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;
using zenririx.Common.ServiceData.TriggeringActions.TriggeredActions;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Threading.Tasks;
using System.Web;

namespace zenririx.Common.ServiceData.BA.Maintenance
{
    public static partial class BAMaintenanceService
    {
        private static string BASE_URL => ConfigurationManager.AppSettings["SkWCFServicesBaseURL"];

        public static async Task<ServiceResponse<MaintenanceAllConfigurationsDTO>> GetConfigurations(Guid solutionId, string webUrl)
        {
            // The web URL is URL-encoded because it goes into the query string. The Guid needs no
            // encoding, because string.Format writes it as hex digits and hyphens.
            return await ServiceConnector.GetAsync<MaintenanceAllConfigurationsDTO>
                (string.Format("{0}/BA.svc/GetAllConfigurationsFromList?solutionId={1}&webUrl={2}",
                BASE_URL, solutionId, HttpUtility.UrlEncode(webUrl)));
        }
    }

}
