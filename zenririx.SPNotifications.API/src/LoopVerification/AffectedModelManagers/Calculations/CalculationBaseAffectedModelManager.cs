/*
 * Base contract for the calculation managers. Each subclass supplies the affected model and the
 * source fields, target fields, configuration name and target description that model is built
 * from. All subclasses share one helper for adding the version label field.
 */
using zenririx.Common.ServiceData.BA;
using zenririx.SPNotifications.Common.TriggeringActions;
using zenririx.SPNotifications.DataAccess.Entities;
using System.Collections.Generic;

namespace zenririx.SPNotifications.API.LoopVerification.AffectedModelManagers.Calculations
{
    internal abstract class CalculationBaseAffectedModelManager : IAffectedModelManager
    {
        public abstract AffectedModel GetAffectedModel(IRetrievableConfiguration configuration);
        protected abstract List<string> GetAffectedSourceFields(CalculationBase configuration);
        protected abstract List<string> GetAffectedTargetFields(CalculationBase configuration);
        protected abstract string GetConfigurationName(IRetrievableConfiguration configuration);
        protected abstract string GetAffectedListModelDescription(CalculationBase configuration);

        /// <summary>
        /// Changes the list it is given and returns that same list. When IncrementVersion is set,
        /// it appends the version label, the same field that the triggered-action manager lists as
        /// the source field of item-updated triggers.
        /// </summary>
        protected List<string> Ensure_UIVersion(CalculationBase configuration, List<string> fields)
        {
            if (configuration.IncrementVersion)
            {
                fields.Add(TriggerringActionsFieldConstants.FIELD_UIVersionLabel);
            }

            return fields;
        }
    }
}
