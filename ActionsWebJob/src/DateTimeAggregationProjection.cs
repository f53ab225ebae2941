/*
 * Reduces each group of date-time values to one result per item: the group key becomes the item id
 * and the latest date becomes its value. It works on IQueryable, so the projection can run in the
 * query provider.
 */
using zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations.Calculations.DataObjects;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations.Values;
using System.Collections.Generic;
using System.Linq;

internal sealed class DateTimeAggregationProjection : GroupAggregatorBase<DateTimeValue>
{
    protected override List<ItemAggregationValue> AggregateGroups(IQueryable<IGrouping<int, DateTimeValue>> groups)
    {
        return groups
            .Select(group => new DateTimeItemAggregationValue
            {
                ItemId = group.Key,
                ValueTyped = group.Select(value => value.Value).Max()
            })
            .ToList<ItemAggregationValue>();
    }
}
