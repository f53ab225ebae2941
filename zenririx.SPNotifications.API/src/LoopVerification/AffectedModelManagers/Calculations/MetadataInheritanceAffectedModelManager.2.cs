/*
 * Describes a metadata inheritance configuration for loop checks through the list-container model,
 * with a fixed display name and an extra lookup column among the source fields.
 */
using System.Collections.Generic;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance;

namespace zenririx.SPNotifications.API.LoopVerification.AffectedModelManagers.Calculations
{
    internal class MetadataInheritanceAffectedModelManager : ListContainerAffectedModelManager
    {
        /// <summary>
        /// Gets the configuration name.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <returns></returns>
        protected override string GetConfigurationName(IRetrievableConfiguration configuration)
        {
            // The name is fixed; the configuration is not read.
            return "Metadata Inheritence";
        }

        /// <summary>
        /// Gets the affected source fields.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <returns></returns>
        protected override List<string> GetAffectedSourceFields(CalculationBase configuration)
        {
            var metadata = configuration as MetadataInheritance;

            var fields = base.GetAffectedSourceFields(configuration);
            // Unlike aggregation, the added field comes from TargetLookupColumnName, defaulting to
            // "FileDirRef" when empty; with every column name empty the source fields are ["ID",
            // "FileDirRef"].
            var sourceLookupColumName = !string.IsNullOrEmpty(metadata.TargetLookupColumnName) ? metadata.TargetLookupColumnName : "FileDirRef";
            fields.Add(sourceLookupColumName);

            return fields;
        }
    }
}
