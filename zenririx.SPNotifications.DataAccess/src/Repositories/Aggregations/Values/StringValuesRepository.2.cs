/*
 * Maps an aggregation value model to a StringValue entity for the generic value repository.
 */
using zenririx.SPNotifications.DataAccess.Entities.Aggregations.Values;
using zenririx.SPNotifications.DataAccess.Models;

namespace zenririx.SPNotifications.DataAccess.Repositories.Aggregations.Values
{
    public class StringValuesRepository : GenericValueRepository<StringValue>
    {
        public StringValuesRepository(NotificationsContext context) : base(context)
        {
        }

        /// <summary>
        /// The value is stored in its string form, and a null value stays null instead of becoming
        /// ""; ParentId goes into ParentItemId.
        /// </summary>
        protected override StringValue GetItem(AggregationValueModel model) =>
            new StringValue
            {
                ItemId = model.ItemId,
                ParentItemId = model.ParentId,
                Value = model.Value?.ToString(),
                AggregationId = model.AggregationId,
                IsFolder = model.IsFolder
            };
    }
}
