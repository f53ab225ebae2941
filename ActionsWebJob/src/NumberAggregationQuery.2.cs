/*
 * Reduces grouped number values to one aggregation result per item, keeping the largest value in
 * each group.
 */
using zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations.Calculations.DataObjects;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations.Values;
using System.Collections.Generic;
using System.Linq;

internal sealed class NumberAggregationQuery : GroupAggregatorBase<NumberValue>
{
    /// <summary>
    /// Each group key becomes the item id; for example values 3, 9 and 4 under key 7 give ItemId 7
    /// with ValueTyped 9.
    /// </summary>
    protected override List<ItemAggregationValue> AggregateGroups(IQueryable<IGrouping<int, NumberValue>> groups)
    {
        return groups
            .Select(g => new NumberItemAggregationValue
            {
                ItemId = g.Key,
                ValueTyped = g.Max(v => v.Value)
            })
            .ToList<ItemAggregationValue>();
    }
}
