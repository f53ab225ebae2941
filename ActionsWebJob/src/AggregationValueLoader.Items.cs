using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.SharePoint.Client;
using zenririx.CSOM.Normalizers;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Models;
using zenririx.SPNotifications.DataAccess.Entities;

/// <summary>
/// The half of AggregationValueLoader that writes the aggregated values into the target items of
/// one loaded batch (written from its caller, CalculateValue, in the way the calculated expression
/// and metadata processors write theirs).
/// </summary>
internal sealed partial class AggregationValueLoader
{
    /// <summary>
    /// Aggregation function ids (AggregationFunction): 2 is Count, whose result is a number
    /// whatever the source column type is.
    /// </summary>
    private const int CountFunctionId = 2;

    /// <summary>
    /// Aggregates the stored values of the batch's target items (their ids are the parent ids of
    /// the values), sets each item's target column where the value differs, and hands the form
    /// update results to update when given.
    /// </summary>
    private void ProcessLoadedItems(ListItemCollection items, IEnumerable<BaseListValue> values, ClientContext clientContext,
        System.Action<Dictionary<int, IList<ListItemFormUpdateValue>>> update, CancellationToken? token)
    {
        token?.ThrowIfCancellationRequested();

        var processor = new BlockFactory().CreateBlock(this.aggregation.FunctionId, this.aggregation.SourceColumnType);
        var parentIds = items.Select(item => item.Id).ToArray();
        var aggregatedValues = this.GetValususByParents(parentIds, processor);

        var newValues = this.GetValues(items, aggregatedValues, processor);
        var originalValues = this.GetValues(items, this.aggregation.TargetColumnName);

        var targetColumnType = this.GetTargetColumnType();
        var converters = new FieldValueConverterBuilder(newValues, targetColumnType, this.aggregation.TargetColumnName)
            .BuildFieldConverters(new RawValueConvertersFactory(ConverterTypes.DEFAULT, clientContext), string.Empty);
        var originalConverters = new FieldValueConverterBuilder(originalValues, targetColumnType, this.aggregation.TargetColumnName)
            .BuildFieldConverters(new RawValueConvertersFactory(ConverterTypes.DEFAULT, clientContext), string.Empty);

        var formUpdates = new Dictionary<int, IList<ListItemFormUpdateValue>>();
        foreach (ListItem item in items)
        {
            var configuration = new UpdateItemConfiguration()
            {
                FieldName = this.aggregation.TargetColumnName,
                Converter = converters[item],
                OriginalConverter = originalConverters[item],
                IncrementItemVersion = this.forceAggregationCalculation
            };

            formUpdates.Add(item.Id, new ListItemUpdater(item).BuildUpdateValues(configuration));
        }

        // The updates are only queued by BuildUpdateValues; they are sent here, in one round trip.
        clientContext.ExecuteQueryRetry();

        update?.Invoke(formUpdates);
    }

    /// <summary>
    /// The type of the values the aggregation writes: a count is a number, the other functions
    /// keep the source column's type (a sum of numbers is a number, the latest date is a date).
    /// </summary>
    private string GetTargetColumnType()
    {
        return this.aggregation.FunctionId == CountFunctionId ? "Number" : this.aggregation.SourceColumnType;
    }
}
