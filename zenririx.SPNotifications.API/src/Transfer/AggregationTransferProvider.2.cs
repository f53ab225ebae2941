/*
 * Adapts the shared transfer workflow of TransferProviderBase to Aggregation configurations. It
 * supplies the repository, builds one configuration manager per entity, and sets the rule that
 * pairs an incoming AggregationTransfer with an existing aggregation.
 */
using System.Transactions;
using zenririx.SPNotifications.API.Transfer.Models;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;
using zenririx.SPNotifications.DataAccess.Repositories;
using zenririx.SPNotifications.DataAccess.Repositories.Configurations;
using zenririx.SPApps.Common.ServerUtilities.Utilities;
using zenririx.SPNotifications.API.Configuration;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations.JsonData;

namespace zenririx.SPNotifications.API.Transfer
{
    class AggregationTransferProvider : TransferProviderBase<Aggregation, AggregationTransfer>
    {
        protected override RetrieveConfigurationBaseRepository<Aggregation> GetRepository(UnitOfWork unitOfWork)
        {
            return unitOfWork.AggregationRepository;
        }

        protected override IBaseConfigurationManager GetConfigurationManager(Aggregation entity, UnitOfWork unitOfWork)
        {
            // Each call builds a new manager for a single entity and hands it the unit of work and
            // the base class's Manager.
            return new AggregationConfigurationManager(entity, unitOfWork, Manager);
        }

        /// <summary>
        /// A pair matches only when both the target list URL and the target column name are equal;
        /// the same list with another column counts as a different aggregation.
        /// </summary>
        protected override bool IsMathed(AggregationTransfer model, Aggregation entity)
        {
            return model.TargetListUrl == entity.TargetListUrl &&
                   model.TargetColumnName == entity.TargetColumnName;
        }
    }
}
