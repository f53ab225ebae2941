/*
 * Loop-verification rules for metadata inheritance: the base list-container source field plus a
 * lookup column, with a fixed configuration name.
 */
using zenririx.Common.ServiceData.BA;
using zenririx.SPNotifications.Common.TriggeringActions;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;
using zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance;
using System.Collections.Generic;

namespace zenririx.SPNotifications.API.LoopVerification.AffectedModelManagers.Calculations
{
    internal class MetadataInheritanceAffectedModelManager : ListContainerAffectedModelManager
    {
        protected override string GetConfigurationName(IRetrievableConfiguration configuration)
        {
            return $"Metadata Inheritence";
        }

        protected override List<string> GetAffectedSourceFields(CalculationBase configuration)
        {
            var metadataInheritance = configuration as MetadataInheritance;
            var fields = base.GetAffectedSourceFields(configuration);
            // Adds the target lookup column, or FileDirRef when none is set. With both columns
            // empty the source fields are ID and FileDirRef, and unlike aggregation no deletion
            // marker is added.
            var lookupFieldName = string.IsNullOrEmpty(metadataInheritance.TargetLookupColumnName) ? "FileDirRef" : metadataInheritance.TargetLookupColumnName;
            fields.Add(lookupFieldName);
            return fields;
        }
    }
}
