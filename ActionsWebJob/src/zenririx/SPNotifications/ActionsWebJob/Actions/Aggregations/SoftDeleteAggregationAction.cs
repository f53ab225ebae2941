/*
 * Marks an aggregation as deleted while keeping its row. The base delete flow is reused, and this
 * override clears the pending-delete flag and sets IsDeleted.
 */
using zenririx.SPNotifications.ActionsWebJob.Actions.Common;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations
{
    public class SoftDeleteAggregationAction : BaseDeleteAggregationAction
    {
        public SoftDeleteAggregationAction() { }

        protected override void DeleteConfiguration(UnitOfWork unitOfWork, Aggregation aggregation)
        {
            aggregation.NeedToDelete = false;
            aggregation.IsDeleted = true;
        }
    }
}
