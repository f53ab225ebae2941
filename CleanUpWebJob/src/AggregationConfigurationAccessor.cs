/*
 * Loads an aggregation configuration by id from the unit of work and exposes its change log,
 * tagged for the average webhook aggregation type.
 */
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;

[ActionTypes(new ActionType[] { ActionType.WebhookApplied_Aggregation_Avg })]
internal sealed class AggregationConfigurationAccessor : ConfigurationAccessorBase<IRetrievableConfiguration>
{
    public override IRetrievableConfiguration GetConfiguration(UnitOfWork unitOfWork, int id)
    {
        return unitOfWork.AggregationRepository.GetAggregationById(id);
    }

    public override ChangeLog GetChangeLog(IRetrievableConfiguration configuration)
    {
        // The cast assumes the argument came from GetConfiguration above; any other
        // IRetrievableConfiguration throws InvalidCastException.
        return ((Aggregation)configuration).ChangeLog;
    }
}
