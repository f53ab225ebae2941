using System;
using System.Collections.Generic;
using zenririx.Common.ServiceData.Calculations;
using zenririx.Common.ServiceData.TriggeringActions.TriggeredActions;

namespace zenririx.Common.ServiceData.BA.Maintenance
{
    /// <summary>
    /// Base class that is used for the detailed maintenance report DTOs
    /// </summary>
    public abstract class MaintenanceConfigurationBaseDTO
    {
        #region Public Properties

        /// <summary>
        /// These fields are shared by the three configuration kinds. Disabled, State and HasErrors
        /// are set independently, and no combination of them is enforced here.
        /// </summary>
        public string Name { get; set; }

        public string Description { get; set; }

        public string ListUrl { get; set; }

        public bool Disabled { get; set; }

        public EConfigurationState State { get; set; }

        public bool HasErrors { get; set; }

        #endregion
    }

    /// <summary>
    /// Maintenance calculation DTO that is used for the detailed maintenance report
    /// </summary>
    public class MaintenanceCalculationDTO : MaintenanceConfigurationBaseDTO
    {
        #region Public Properties

        public int CalculationId { get; set; }

        public CalculationType CalculationType { get; set; }

        #endregion
    }

    /// <summary>
    /// Maintenance triggered action DTO that is used for the detailed maintenance report
    /// </summary>
    public class MaintenanceTADTO : MaintenanceConfigurationBaseDTO
    {
        #region Public Properties

        public int Id { get; set; }

        /// <summary>
        /// A triggered action carries both an int Id and a Guid ReferenceId, while a scheduled
        /// action is identified by a Guid alone.
        /// </summary>
        public Guid ReferenceId { get; set; }

        public TriggerType TriggerType { get; set; }

        #endregion
    }

    /// <summary>
    /// Maintenance scheduled action DTO that is used for the detailed maintenance report
    /// </summary>
    public class MaintenanceSADTO : MaintenanceConfigurationBaseDTO
    {
        #region Public Properties

        public Guid Id { get; set; }

        #endregion
    }

    /// <summary>
    /// Maintenance all configurations DTO that is used for the detailed maintenance report
    /// </summary>
    public class MaintenanceAllConfigurationsDTO
    {
        #region Public Properties

        /// <summary>
        /// Each list is initialized, so an empty report or JSON with an array left out still yields
        /// empty lists.
        /// </summary>
        public List<MaintenanceCalculationDTO> Calculations { get; set; } = new List<MaintenanceCalculationDTO>();

        public List<MaintenanceTADTO> TriggeredActions { get; set; } = new List<MaintenanceTADTO>();

        public List<MaintenanceSADTO> ScheduledActions { get; set; } = new List<MaintenanceSADTO>();

        #endregion
    }
}
