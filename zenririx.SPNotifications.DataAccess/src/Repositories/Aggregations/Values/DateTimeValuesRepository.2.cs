/*
 * Turns aggregation value models into DateTimeValue entities for the generic value repository's
 * batch save.
 */
using System;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations.Values;
using zenririx.SPNotifications.DataAccess.Models;

namespace zenririx.SPNotifications.DataAccess.Repositories.Aggregations.Values
{
    public class DateTimeValuesRepository : GenericValueRepository<DateTimeValue>
    {
        public DateTimeValuesRepository(NotificationsContext context) : base(context)
        {
        }

        protected override DateTimeValue GetItem(AggregationValueModel model)
        {
            return new DateTimeValue
            {
                ItemId = model.ItemId,
                ParentItemId = model.ParentId,
                Value = model.Value as DateTime?,
                AggregationId = model.AggregationId,
                IsFolder = model.IsFolder
            };
        }
    }
}
