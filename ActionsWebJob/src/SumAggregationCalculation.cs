/*
 * Computes, for each item, the sum of its grouped number values, turning each group keyed by item
 * id into a numeric aggregation value.
 */
using zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations.Calculations.DataObjects;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations.Values;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

internal sealed class SumAggregationCalculation : GroupAggregatorBase<NumberValue>
{
    protected override List<ItemAggregationValue> AggregateGroups(IQueryable<IGrouping<int, NumberValue>> query)
    {
        var results =
                query.Select(n => new NumberItemAggregationValue()
                {
                    ItemId = n.Key,
                    ValueTyped = n.Sum(s => s.Value)
                })
                .ToList();

        return results.ToList<ItemAggregationValue>();
    }

    /// <summary>
    /// The result is a fixed boxed integer zero, whatever groups were aggregated.
    /// </summary>
    public override object GetResult()
    {
        return 0;
    }
}
