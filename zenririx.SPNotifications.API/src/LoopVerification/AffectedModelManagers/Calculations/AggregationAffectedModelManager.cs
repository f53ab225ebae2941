/*
 * Describes, for loop verification, which source fields an aggregation reacts to and the name
 * shown for it. It extends the list-container rules inherited from its base class.
 */
using zenririx.Common.ServiceData.BA;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;
using System.Collections.Generic;
namespace zenririx.SPNotifications.API.LoopVerification.AffectedModelManagers.Calculations
{
    internal class AggregationAffectedModelManager : ListContainerAffectedModelManager
    {
        protected override List<string> GetAffectedSourceFields(CalculationBase configuration)
        {
            var aggregation = configuration as Aggregation;
            var fields = base.GetAffectedSourceFields(configuration);
            // Adds the source lookup column, or FileDirRef when none is set. With both
            // SourceColumnName and SourceLookupColumnName empty, the fields become ID, FileDirRef
            // and the deletion marker.
            var lookupFieldName = string.IsNullOrEmpty(aggregation.SourceLookupColumnName) ? "FileDirRef" : aggregation.SourceLookupColumnName;
            fields.Add(lookupFieldName);
            // This is the same '<ItemDeleted>' marker that the triggered-action manager lists for
            // lists whose items an action deletes, so removing a source item counts as a change
            // this aggregation depends on.
            fields.Add("<ItemDeleted>");
            return fields;
        }

        protected override string GetConfigurationName(IRetrievableConfiguration configuration)
        {
            using (var unitOfWork = new UnitOfWork())
            {
                var aggregation = configuration as Aggregation;
                // Opens its own unit of work, which is disposed once the name is built, to look up
                // the aggregation function by its id. The text uses the function's system name.
                var calculationFunction = unitOfWork.AggregationFunctionsRepository.GetByID(aggregation.FunctionId);
                return $"Aggregation function '{calculationFunction.SystemName}'";
            }
        }
    }
}
