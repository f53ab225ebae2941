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
    public static class BAMaintenanceService
    {
        private static string BASE_URL => ConfigurationManager.AppSettings["SkWCFServicesBaseURL"];

        /// <summary>
        /// Lists every calculation, triggered and scheduled action of one solution on the given
        /// site.
        /// </summary>
        public static async Task<ServiceResponse<MaintenanceAllConfigurationsDTO>> GetConfigurations(Guid solutionId, string webUrl)
        {
            // Only the web URL is URL-encoded; the Guid formats as plain hex with dashes and needs
            // no escaping.
            return await ServiceConnector.GetAsync<MaintenanceAllConfigurationsDTO>
                (string.Format("{0}/BA.svc/GetAllConfigurationsFromList?solutionId={1}&webUrl={2}",
                BASE_URL, solutionId, HttpUtility.UrlEncode(webUrl)));
        }
    }

    public class MaintenanceCalculationDTO : MaintenanceConfigurationBaseDTO
    {
        public MaintenanceCalculationDTO()
        {

        }
        public int CalculationId { get; set; }
        public CalculationType CalculationType { get; set; }
    }

    /// <summary>
    /// Fields shared by all three kinds of configuration so the overview can show them in one
    /// table.
    /// </summary>
    public abstract class MaintenanceConfigurationBaseDTO
    {
        #region Properties
        public string Name { get; set; }
        public string Description { get; set; }
        public string ListUrl { get; set; }
        public bool Disabled { get; set; }
        public EConfigurationState State { get; set; }
        public bool HasErrors { get; set; }
        #endregion
    }

    /// <summary>
    /// Triggered actions use an int id plus a separate Guid reference, unlike scheduled actions.
    /// </summary>
    public class MaintenanceTADTO : MaintenanceConfigurationBaseDTO
    {
        #region Properties
        public int Id { get; set; }
        public Guid ReferenceId { get; set; }
        public TriggeringActions.TriggeredActions.TriggerType TriggerType { get; set; }
        #endregion
    }

    public class MaintenanceSADTO : MaintenanceConfigurationBaseDTO
    {
        #region Properties
        public Guid Id { get; set; }
        #endregion
    }

    /// <summary>
    /// Lists start empty so a response missing a section still deserializes to empty, not null.
    /// </summary>
    public class MaintenanceAllConfigurationsDTO
    {
        #region Properties
        public List<MaintenanceCalculationDTO> Calculations { get; set; } = new List<MaintenanceCalculationDTO>();
        public List<MaintenanceTADTO> TriggeredActions { get; set; } = new List<MaintenanceTADTO>();
        public List<MaintenanceSADTO> ScheduledActions { get; set; } = new List<MaintenanceSADTO>();
        #endregion
    }

}
