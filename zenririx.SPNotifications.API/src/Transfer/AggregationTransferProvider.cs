/*
 * Adapts the generic transfer base to Aggregation configurations. It supplies the repository that
 * loads them and a configuration manager built for each entity with the inherited Manager. It also
 * sets the rule that pairs an incoming transfer model with an existing aggregation.
 */
using zenririx.SPNotifications.API.Configuration;
using zenririx.SPNotifications.API.Transfer.Models;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;
using zenririx.SPNotifications.DataAccess.Repositories.Configurations;

namespace zenririx.SPNotifications.API.Transfer
{
    internal class AggregationTransferProvider : TransferProviderBase<Aggregation, AggregationTransfer>
    {
        protected override RetrieveConfigurationBaseRepository<Aggregation> GetRepository(UnitOfWork unitOfWork)
        {
            return unitOfWork.AggregationRepository;
        }

        protected override IBaseConfigurationManager GetConfigurationManager(Aggregation entity, UnitOfWork unitOfWork)
        {
            return new AggregationConfigurationManager(entity, unitOfWork, Manager);
        }

        /// <summary>
        /// Both the target list URL and the target column name must be equal. For example, the same
        /// list with a different column gives no match.
        /// </summary>
        protected override bool IsMathed(AggregationTransfer model, Aggregation entity)
        {
            return model.TargetListUrl == entity.TargetListUrl && model.TargetColumnName == entity.TargetColumnName;
        }
    }
}
