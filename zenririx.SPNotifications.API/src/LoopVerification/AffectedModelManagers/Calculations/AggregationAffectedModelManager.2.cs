/*
 * Describes an aggregation configuration for loop checks by reusing the list-container model
 * building, and adds the lookup column the aggregation reads from its source list.
 */
using System.Collections.Generic;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;

namespace zenririx.SPNotifications.API.LoopVerification.AffectedModelManagers.Calculations
{
    internal class AggregationAffectedModelManager : ListContainerAffectedModelManager
    {
        /// <summary>
        /// Gets the configuration name.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <returns></returns>
        protected override string GetConfigurationName(IRetrievableConfiguration configuration)
        {
            // The unit of work is opened only for this lookup and is disposed once the name has
            // been built.
            using (var unitOfWork = new UnitOfWork())
            {
                var aggregation = configuration as Aggregation;
                // The function is fetched by FunctionId so that its SystemName forms the display
                // name, e.g. Aggregation function 'Sum' for a function named Sum.
                var aggregationFunction = unitOfWork.AggregationFunctionsRepository.GetByID(aggregation.FunctionId);
                return "Aggregation function '" + aggregationFunction.SystemName + "'";
            }
        }

        /// <summary>
        /// Gets the affected source fields.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <returns></returns>
        protected override List<string> GetAffectedSourceFields(CalculationBase configuration)
        {
            var aggregation = configuration as Aggregation;

            var fields = base.GetAffectedSourceFields(configuration);
            // Adds the lookup column to the base result (SourceColumnName, or "ID" when empty),
            // defaulting to "FileDirRef"; with both names empty the list is ["ID", "FileDirRef"].
            var sourceLookupColumName = !string.IsNullOrEmpty(aggregation.SourceLookupColumnName) ? aggregation.SourceLookupColumnName : "FileDirRef";
            fields.Add(sourceLookupColumName);

            return fields;
        }
    }
}
