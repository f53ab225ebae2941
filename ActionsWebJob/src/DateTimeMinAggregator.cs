/*
 * Reduces date-time values grouped by parent item to the earliest value of each group, giving one
 * result per parent that has any values.
 */
using System.Collections.Generic;
using System.Linq;
using zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations.Calculations.DataObjects;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations.Values;

internal sealed class DateTimeMinAggregator : GroupAggregatorBase<DateTimeValue>
{
    protected override List<ItemAggregationValue> AggregateGroups(IQueryable<IGrouping<int, DateTimeValue>> queryGroup)
    {
        // The projection stays on the IQueryable, so Min is evaluated by the query provider, and
        // ToList runs the query.
        return queryGroup
            .Select(group => new DateTimeItemAggregationValue
            {
                ItemId = group.Key,
                ValueTyped = group.Select(value => value.Value).Min()
            })
            .ToList<ItemAggregationValue>();
    }
}
