using System.Collections.Generic;
using System.Linq;
using zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations.Calculations.DataObjects;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations.Values;

/// <summary>
/// Builds the count aggregation values of the grouped items. A count is offered for every column
/// type, so it counts the rows of whichever values store the source column type chose.
/// </summary>
internal sealed class CountAggregationBuilder :
    GroupAggregatorBase<BaseValue>
{
    public CountAggregationBuilder()
    { }

    protected override List<ItemAggregationValue> AggregateGroups(
        IQueryable<IGrouping<int, BaseValue>> results)
    {
        // Each group key becomes the item id and its row count the value, so an item with three
        // matching rows gets 3.
        return results
            .Select(s => new NumberItemAggregationValue
            {
                ItemId = s.Key,
                ValueTyped = s.Count()
            }).ToList<ItemAggregationValue>();
    }

    /// <summary>
    /// Always returns zero rather than a count; the per-item counts come only from AggregateGroups.
    /// </summary>
    public override object GetResult()
    {
        return 0;
    }
}
