/*
 * Evaluates a calculated expression for list items and turns each result into a field value.
 * EvaluateConverters makes three passes. First it evaluates each item and picks a converter. Next
 * each converter queues what it needs, with one server round trip if any did. Last it converts.
 * PrepareDataSources fills the inherited dataSource from stored change-log values grouped by item.
 * Per-item failures are logged and stored as user errors, so one bad item does not stop the rest.
 */
using zenririx.CSOM.Normalizers;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.ActionsWebJob.Actions.Calculations.DataObjects;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.A1;
using zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression;
using zenririx.SPNotifications.DataAccess.Factories;

internal sealed class CalculatedExpressionValues : ExpressionValuesManager
{
    private CalculatedExpression Calculation;

    internal CalculatedExpressionValues(ExpressionsData expressionsData, CalculatedExpression calculation) : base(expressionsData, calculation.TenantId, calculation.WebUrl, calculation.TargetListId, calculation.SolutionId)
    {
        this.Calculation = calculation;
    }

    /// <summary>
    /// Returns null and logs nothing when no logger is given. Otherwise it logs through the base
    /// class and also saves the message with its telemetry info as a user error in a separate
    /// UnitOfWork.
    /// </summary>
    protected override TelemetryInfo LogItemException(ILogger logger, ListItem item, Exception ex)
    {
        TelemetryInfo info = null;

        if (logger != null)
        {
            info = base.LogItemException(logger, item, ex);

            using (UnitOfWork unitOfWork = new UnitOfWork())
            {
                UserErrorWriter.SaveUserError(unitOfWork, ex.Message, info);
            }
        }

        return info;
    }

    public Dictionary<ListItem, object> EvaluateConverters(ListItemCollection items, ClientContext cc, string expressionProvider, string fieldType, string targetObjectId, ILogger logger)
    {
        RawValueConvertersFactory rvcFactory = new RawValueConvertersFactory();

        Dictionary<ListItem, ISPFieldValueConverter> fieldValueConverters = new Dictionary<ListItem, ISPFieldValueConverter>();

        // Preload currently used for all placeholders
        PreparePlaceholdersData(cc);

        // Evaluate for each of the items
        // For the first N editable items if there is an exception - log it and break/rethrow, general exceptions are not supported
        int i = 0;
        // i counts every item visited, since it is incremented in finally whether or not the item
        // succeeded. evaluated counts only successes. Both drive the rethrow rule below.
        int evaluated = 0;
        int count = items.Count;
        const int gainThreshold = 100;
        foreach (ListItem item in items)
        {
            try
            {
                // Only the first evaluation result is used. An empty result makes First throw,
                // which is handled like any other per-item failure.
                var evaluationResult = this.EvaluateForListItem(item.Id).First().EvaluationResult;

                ISPFieldValueConverter fieldValueConverter = rvcFactory.GetFieldConverter(expressionProvider, fieldType, evaluationResult, targetObjectId);

                fieldValueConverters.Add(item, fieldValueConverter);
                evaluated++;
            }
            catch (Exception ex)
            {
                // Rethrows only when no item has succeeded yet and this is the last item or past
                // index 100. With three failing items, items 0 and 1 are logged and item 2 throws.
                // With 500 failing items, 0 to 100 are logged and 101 throws. After any success,
                // later failures are only logged.
                if (i == count - 1 || i > gainThreshold)
                {
                    if (evaluated == 0)
                        throw new Exception(ex.Message, ex);
                }

                LogItemException(logger, item, ex);
            }

            finally
            {
                i++;
            }
        }

        bool shouldExecute = false;

        // Items that failed evaluation have no converter and are left out from here on.
        foreach (var keyValue in fieldValueConverters)
        {
            try
            {
                if (keyValue.Value.PrepareData(cc))
                {
                    shouldExecute = true;
                }
            }
            catch (Exception ex)
            {
                LogItemException(logger, keyValue.Key, ex);
            }
        }

        // All converters queue their loads first so a single ExecuteQueryRetry serves every item.
        // The call is skipped when no converter asked for data.
        if (shouldExecute)
        {
            cc.ExecuteQueryRetry();
        }

        Dictionary<ListItem, object> results = new Dictionary<ListItem, object>();

        foreach (var keyValue in fieldValueConverters)
        {
            try
            {
                // A non-string result of Convert becomes null through the as cast, and the item is
                // still added with that null value.
                string value = keyValue.Value.Convert() as string;

                results.Add(keyValue.Key, value);
            }
            catch (Exception ex)
            {
                LogItemException(logger, keyValue.Key, ex);
            }
        }

        return results;
    }

    public void PrepareDataSources(int[] evaluationItems)
    {
        using (UnitOfWork unitOfWork = new UnitOfWork())
        {
            var columnRefs = this.Calculation.ChangeLogColumnRefs;

            // Only the first column ref's change log is used. With no column refs no values are
            // loaded, and dataSource ends up an empty list.
            int? changeLogId = columnRefs.FirstOrDefault()?.ChangeLogColumn.ChangeLogId;

            var allValues = new List<BaseListValue>();
            var allColumns = new List<ChangeLogColumn>();

            if (changeLogId.HasValue)
            {
                var repositories = new ListValuesRepositoryFactory(unitOfWork).GetAllRepositiries();
                repositories.ForEach(repo => allValues.AddRange(repo.GetValues(evaluationItems.ToList(), changeLogId.Value)));
                allColumns = unitOfWork.ChangeLogRepository.GetByID(changeLogId.Value).Columns;
            }

            var columnsData = new Dictionary<string, object>();

            // Builds one data source per item id. ToDictionary throws if an item has two values
            // with the same field name, or if two columns share a DB field name.
            // AdditionalFieldInfo is the same column map for every item.
            this.dataSource = allValues.GroupBy(value => value.ItemId).Select(g => new ExpressionDataSource
            {
                ItemId = g.Key,
                FieldValues = g.ToDictionary(val => val.FieldName, item => item.RawValue),
                OriginalFieldValues = new Dictionary<string, string>(), AdditionalFieldInfo = allColumns.ToDictionary(column => column.GetDbFieldName(), column => column.ColumnData), ItemRelatedData = new Dictionary<string, object>(), SharedData = new Dictionary<string, object>()
            }).ToList();
        }
    }
}
