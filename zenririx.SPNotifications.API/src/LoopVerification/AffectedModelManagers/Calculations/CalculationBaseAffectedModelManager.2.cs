using System.Collections.Generic;
using zenririx.Common.ServiceData.BA;
using zenririx.SPNotifications.Common.TriggeringActions;
using zenririx.SPNotifications.DataAccess.Entities;

namespace zenririx.SPNotifications.API.LoopVerification.AffectedModelManagers.Calculations
{
    /// <summary>
    /// Base for calculation managers. Subclasses define which fields are read and written, while
    /// version handling is shared here.
    /// </summary>
    internal abstract class CalculationBaseAffectedModelManager : IAffectedModelManager
    {
        /// <summary>
        /// Gets the affected model.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <returns></returns>
        public abstract AffectedModel GetAffectedModel(IRetrievableConfiguration configuration);
        /// <summary>
        /// Gets the affected source fields.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <returns></returns>
        protected abstract List<string> GetAffectedSourceFields(CalculationBase configuration);
        /// <summary>
        /// Gets the affected target fields.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <returns></returns>
        protected abstract List<string> GetAffectedTargetFields(CalculationBase configuration);
        /// <summary>
        /// Gets the configuration name.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <returns></returns>
        protected abstract string GetConfigurationName(IRetrievableConfiguration configuration);
        /// <summary>
        /// Gets the affected list model description.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <returns></returns>
        protected abstract string GetAffectedListModelDescription(CalculationBase configuration);
        /// <summary>
        /// Ensure UI versión.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="fields">The fields.</param>
        /// <returns></returns>
        protected List<string> Ensure_UIVersion(CalculationBase configuration, List<string> fields)
        {
            // A rule that increments the version also writes the version label. This links it to
            // triggered actions that fire when an item is saved.
            if (configuration.IncrementVersion)
            {
                fields.Add(TriggerringActionsFieldConstants.FIELD_UIVersionLabel);
            }
            return fields;
        }
    }
}
