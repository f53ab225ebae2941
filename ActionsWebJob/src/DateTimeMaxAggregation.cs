/*
 * Computes the latest date-time value per item. Each group, keyed by an int item id, becomes one
 * DateTimeItemAggregationValue holding the maximum Value of its members.
 */
using zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations.Calculations.DataObjects;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations.Values;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

internal sealed class DateTimeMaxAggregation : GroupAggregatorBase<DateTimeValue>
{
    public DateTimeMaxAggregation()
    {
        
    }

    protected override List<ItemAggregationValue> AggregateGroups(IQueryable<IGrouping<int, DateTimeValue>> queryResult)
    {
        // The projection is built on the IQueryable, so the grouping and Max are evaluated by the
        // query provider when ToList runs.
        return queryResult.Select(s => new DateTimeItemAggregationValue()
        {
            ItemId = s.Key,
            ValueTyped = s.Select(sInner => sInner.Value).Max()
        }).ToList<ItemAggregationValue>();
    }
}
