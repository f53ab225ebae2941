/*
 * Concrete aggregation delete action whose configuration step removes the aggregation entity
 * itself.
 */
namespace zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations {
    using Microsoft.SharePoint.Client;
    using zenririx.SPNotifications.ActionsWebJob.Actions.Common;
    using zenririx.SPNotifications.Common;
    using zenririx.SPNotifications.DataAccess;
    using zenririx.SPNotifications.DataAccess.Entities;
    /// <summary>
    /// Aggregation action to delete work.
    /// </summary>
    public class DeleteAggregationAction: zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations.BaseDeleteAggregationAction{
        /// <summary>
        /// Runs after the base has removed webhooks, the change log, other actions and user errors.
        /// The base's following Save persists this delete.
        /// </summary>
        protected override void DeleteConfiguration(zenririx.SPNotifications.DataAccess.UnitOfWork unitOfWork, zenririx.SPNotifications.DataAccess.Entities.Aggregations.Aggregation aggregation)
        { 
            unitOfWork.AggregationRepository.Delete(aggregation);
        }
    }
}
