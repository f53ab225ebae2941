/*
 * Computes, for each item, the average of its grouped number values, turning each group keyed by
 * item id into a numeric aggregation value.
 */
using zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations.Calculations.DataObjects;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations.Values;
using System.Collections.Generic;
using System.Linq;

internal sealed class AverageAggregationCalculation : GroupAggregatorBase<NumberValue>
{
    protected override List<ItemAggregationValue> AggregateGroups(IQueryable<IGrouping<int, NumberValue>> query)
    {
        var results =
                query.Select(n => new NumberItemAggregationValue()
                {
                    ItemId = n.Key,
                    ValueTyped = n.Average(s => s.Value)
                })
                .ToList();

        // The typed list is widened to the base value type so it matches the override's return
        // type.
        return results.ToList<ItemAggregationValue>();
    }
}
