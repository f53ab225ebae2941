using System.Collections.Generic;
using System.Linq;
using zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations.Calculations.DataObjects;

/// <summary>
/// One aggregation function (sum, count, min, max, average) over the stored values of an
/// aggregation: one result per parent item, and the value an item without stored values gets.
/// </summary>
internal interface IAggregationProcessor
{
    List<ItemAggregationValue> AggregateItems(IQueryable query);

    object GetResult();
}
