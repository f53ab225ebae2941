/*
 * Aggregates number values per item by keeping the largest one. The input groups are keyed by an
 * int that becomes each result's ItemId. This class only defines how each group becomes a result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using zenririx.SPApps.Common.ServerUtilities;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations.Calculations;
using zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations.Calculations.DataObjects;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.ValueProviders;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.ValueProviders;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations.Values;
using zenririx.SPNotifications.DataAccess.Repositories.ListValues;
using Calc = zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations.Calculations;

internal sealed class NumberAggregationQuery : GroupAggregatorBase<NumberValue>
{
    public NumberAggregationQuery()
    {
    }

    protected override List<ItemAggregationValue> AggregateGroups(IQueryable<IGrouping<int, NumberValue>> itemsGroupedBySearchKey)
    {
        // Because the input is IQueryable, the Select with Max is built as a query and runs only
        // at ToList. It yields one NumberItemAggregationValue per group; for a group with values
        // 3, 9 and 5, ValueTyped is 9.
        return itemsGroupedBySearchKey
            .Select(aggregation => new NumberItemAggregationValue
            {
                ItemId = aggregation.Key,
                ValueTyped = aggregation.Max(numberValue => numberValue.Value)
            })
            .ToList<ItemAggregationValue>();
    }
}
