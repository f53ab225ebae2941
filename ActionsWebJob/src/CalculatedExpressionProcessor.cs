/*
 * Recomputes a calculated expression for a batch of list items and records the resulting field
 * updates. Process first runs the base processing and builds the expression. It then prepares the
 * expression's data sources for the source item ids and evaluates it against the items. The new
 * values and the items' current target-column values both go through field converters, and a
 * ListItemUpdater for each item builds its update values from them. Pending client requests are
 * executed before the collected updates are persisted through the unit of work.
 */
using Microsoft.SharePoint.Client;
using zenririx.CSOM.Normalizers;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Models;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.ValueProviders.ItemsProcessingManagers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression;

using System.Collections.Generic;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using System.Linq;

internal sealed class CalculatedExpressionProcessor : InitActionItemsProcessor
{
    CalculatedExpression _calculatedExpression;
    readonly ClientContext _context;

    internal CalculatedExpressionProcessor(UnitOfWork unitOfWork, ClientContext context, CalculatedExpression calculatedExpression, ClientContext copyToContext, ILogger logger) : base(unitOfWork, context,logger)
    {
        _calculatedExpression = calculatedExpression;
        // Evaluation uses the copy-to context, which is kept apart from the base Context used for
        // the converters and for query execution.
        _context = copyToContext;
    }

    public override void Process(
        ItemsProcessingConfiguration configuration,
        ListItemCollection items,
        IEnumerable<BaseListValue> sourceValues)
    {
        base.Process(configuration, items,sourceValues);

        var expressionConverter = new CalculatedExpressionFactory();
        var valuesManager = expressionConverter.BuildCalculatedExpression(_calculatedExpression);

        // Data sources are prepared for the ids carried by the source values, not for the ids of
        // the items.
        var parentUpdateIds = sourceValues.Select(item => item.ItemId).ToArray();
        valuesManager.PrepareDataSources(parentUpdateIds);

        var itemsToUpdate = valuesManager.EvaluateConverters(
                                    items,
                                    _context,
                                    _calculatedExpression.TargetColumnType,
                                    _calculatedExpression.TargetColumnName,
                                    _calculatedExpression.TargetColumnData,
                                    Logger);

        var formUpdates = new Dictionary<int, IList<ListItemFormUpdateValue>>();

        var converter = new RawValueConvertersFactory(ConverterTypes.DEFAULT, Context);
        var fieldValueConverters = new FieldValueConverterBuilder(itemsToUpdate, _calculatedExpression.TargetColumnType, _calculatedExpression.TargetColumnName)
                                        .BuildFieldConverters(converter, string.Empty);

        // Current target-column values are captured and converted as well, so each update
        // configuration holds both a new and an original converter. The original converters
        // receive TargetColumnData, while the new-value converters receive an empty string.
        var originalValues = GetColumnValues(items, _calculatedExpression.TargetColumnName);
        var originalConverter = new RawValueConvertersFactory(ConverterTypes.DEFAULT, Context);
        var originalValueConverters = new FieldValueConverterBuilder(originalValues, _calculatedExpression.TargetColumnType, _calculatedExpression.TargetColumnName)
                                        .BuildFieldConverters(originalConverter, _calculatedExpression.TargetColumnData);

        // Only items returned by the evaluation get updates. Indexing the converter dictionaries
        // requires each of these items to be present in both, otherwise a KeyNotFoundException is
        // thrown.
        foreach (var itemToUpdate in itemsToUpdate)
        {
            var item = itemToUpdate.Key;
            var listItemUpdater = new ListItemUpdater(item);

            var updateConfiguration = new UpdateItemConfiguration()
            {
                FieldName = _calculatedExpression.TargetColumnName,
                Converter = fieldValueConverters[item],
                OriginalConverter = originalValueConverters[item]
            };

            var updateValues = listItemUpdater.BuildUpdateValues(updateConfiguration);
            formUpdates.Add(item.Id, updateValues);
        }

        // Sends the queued client requests before the updates are persisted.
        Context.ExecuteQueryRetry();
        PersistFormUpdates(formUpdates, UnitOfWork);
    }

    private Dictionary<ListItem, object> GetColumnValues(ListItemCollection items, string columnName)
    {
        var values = new Dictionary<ListItem, object>();
        foreach (ListItem item in items)
        {
            // Dictionary.Add throws if the same ListItem instance appears twice.
            values.Add(item, item[columnName]);
        }
        return values;
    }
}
