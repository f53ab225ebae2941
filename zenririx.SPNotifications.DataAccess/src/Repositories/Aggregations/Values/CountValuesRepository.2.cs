/*
 * Turns aggregation value models into CountValue entities for the generic value repository's batch
 * save.
 */
using zenririx.SPNotifications.DataAccess.Entities.Aggregations.Values;
using zenririx.SPNotifications.DataAccess.Models;

namespace zenririx.SPNotifications.DataAccess.Repositories.Aggregations.Values
{
    public class CountValuesRepository : GenericValueRepository<CountValue>
    {
        public CountValuesRepository(NotificationsContext context) : base(context)
        {
        }

        /// <summary>
        /// The model's Value is not copied; a count row keeps only the item, parent, aggregation
        /// and folder fields.
        /// </summary>
        protected override CountValue GetItem(AggregationValueModel model) =>
            new CountValue
            {
                ItemId = model.ItemId,
                ParentItemId = model.ParentId,
                AggregationId = model.AggregationId,
                IsFolder = model.IsFolder
            };
    }
}
