/*
 * Computes the smallest number value for each group, where the groups arrive already keyed by item
 * id. It returns one number aggregation value per group.
 */
using System.Collections.Generic;
using System.Linq;
using zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations.Calculations.DataObjects;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations.Values;

/// <summary>
/// Builds the minimum aggregation values of the grouped items
/// </summary>
internal sealed class MinAggregationBuilder :
    GroupAggregatorBase<NumberValue>
{
    public MinAggregationBuilder()
    { }

    protected override List<ItemAggregationValue> AggregateGroups(
        IQueryable<IGrouping<int, NumberValue>> results)
    {
        // For values 3, 1 and 7 grouped under key 12, this yields ItemId 12 with ValueTyped 1.
        return results
            .Select(s => new NumberItemAggregationValue
            {
                ItemId = s.Key,
                ValueTyped = s.Min(x => x.Value)
            }).ToList<ItemAggregationValue>();
    }
}
