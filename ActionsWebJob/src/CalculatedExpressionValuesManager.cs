/*
 * Evaluates a calculated expression for SharePoint list items and turns each result into a string
 * value for the target list. GetItemValues works in three passes: evaluate and pick a field
 * converter per item, let converters queue data loads and run one batched query if any did, then
 * convert. Failures for single items are logged and stored as user errors instead of stopping the
 * run, unless nothing has succeeded by the cut-off described below. UpdateChangeLogValues rebuilds
 * per-item data sources from stored change-log values and re-evaluates expressions that reference
 * this one.
 */
using Microsoft.SharePoint.Client;
using zenririx.CSOM.Normalizers;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression;
using zenririx.SPNotifications.DataAccess.Factories;
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class CalculatedExpressionValuesManager : ExpressionValuesManager
{
    /// <summary>
    /// Expression 
    /// </summary>
    private CalculatedExpression _recalculation;

    /// <summary>
    /// Passes the expression's tenant, web URL, target list and solution to the base, and keeps the
    /// expression for UpdateChangeLogValues.
    /// </summary>
    internal CalculatedExpressionValuesManager(ExpressionsData data, CalculatedExpression expression) : base(data, expression.TenantId, expression.WebUrl, expression.TargetListId, expression.SolutionId)
    {
        _recalculation = expression;
    }        

    /// <summary>
    /// With no logger nothing is logged or saved and null is returned; otherwise the base telemetry
    /// is also persisted as a user error in its own unit of work, separate from any caller's.
    /// </summary>
    protected override TelemetryInfo LogItemException(ILogger logger, ListItem item, Exception ex)
    {
        TelemetryInfo properties = null;
        if (logger != null)
        {
            properties = base.LogItemException(logger, item, ex);
            using (var dal = new UnitOfWork())
            {
                UserErrorWriter.SaveUserError(dal, ex.Message, properties);
            }
        }
        return properties;
    }

    public Dictionary<ListItem, object> GetItemValues(ListItemCollection sourceItems, ClientContext clientContext, string webUrl, string listGuid, string solutionId, ILogger logger)
    {
        var converters = new RawValueConvertersFactory(ConverterTypes.Read);
        var fieldConverters = new Dictionary<ListItem, ISPFieldValueConverter>();
        // Placeholder data must be loaded before evaluation, since the loop below evaluates every
        // item against it.
        PreparePlaceholdersData(clientContext);

        int successfulItemsCount = 0;
        for (int i = 0, count = sourceItems.Count; i < count; i++)
        {
            var listItem = sourceItems[i];
            try
            {
                var raw = EvaluateForListItem(listItem.Id).First().EvaluationResult;
                var fieldConverter = converters.GetFieldConverter(webUrl, listGuid, raw, solutionId);
                fieldConverters.Add(listItem, fieldConverter);
                successfulItemsCount++;
            }
            catch (Exception exc)
            {
                // An item that fails is rethrown only when it is the last item or its index is
                // above 100, and only if no item has succeeded yet. Example: five items that all
                // fail log indexes 0 to 3 and throw at index 4; with 300 failing items, indexes 0
                // to 100 are logged and index 101 throws; one early success prevents any rethrow.
                if (i == count - 1 || i > 100)
                {
                    if (successfulItemsCount == 0)
                    {
                        throw;
                    }
                }

                LogItemException(logger, listItem, exc);
                continue;

            }
        }

        bool prepareDataDone = false;
        foreach (var field in fieldConverters)
        {
            try
            {
                // Converters only queue their loads here; the flag records whether any of them
                // needs a server round trip.
                if (field.Value.PrepareData(clientContext))
                    prepareDataDone = true;
            }
            catch (Exception exc)
            {
                LogItemException(logger, field.Key, exc);
            }
        }

        if (prepareDataDone)
        {
            // One batched request serves every converter that queued data, called with arguments
            // 10 and 500, and is skipped when none did.
            clientContext.ExecuteQueryRetry(10, 500);
        }

        var resultValues = new Dictionary<ListItem, object>();
        foreach (var column in fieldConverters)
        {
            try
            {
                // A result that is not a string is stored as null; items whose conversion throws
                // are left out of the returned dictionary.
                var result = column.Value.Convert() as string;
                resultValues.Add(column.Key, result);
            }
            catch (Exception ex)
            {
                LogItemException(logger, column.Key, ex);
                continue;
            }
        }
        return resultValues;
    }
    public void UpdateChangeLogValues(int[] ids)
    {
        using (var unitOfWork = new UnitOfWork())
        {
            var refs = _recalculation.ChangeLogColumnRefs;
            // The change log id is taken from the first column reference only; with no references,
            // both lists stay empty and the expressions are evaluated with an empty data source
            // list.
            var changeLogColumnId = refs.FirstOrDefault()?.ChangeLogColumn.ChangeLogId;

            var lstValues = new List<BaseListValue>();
            var cl = new List<ChangeLogColumn>();

            if(changeLogColumnId != null)
            {
                cl = unitOfWork.ChangeLogRepository.GetByID(changeLogColumnId.Value).Columns;

                var repos = new ListValuesRepositoryFactory(unitOfWork).GetAllRepositiries();
                repos.ForEach(repo => {

                    // Every list value repository is asked for every column of the change log, so
                    // values of any stored type for the given item ids end up in one list.
                    cl.ForEach(column => lstValues.AddRange(repo.GetByChangeLogColumnIdAndItemIds(column.Id, ids)));

                });
            }

            var dict = new Dictionary<string, object>();
            // Produces one data source per item id: each change-log column name maps to that
            // item's value, converted to the CLR type mapped from the column's InternalType, and
            // the current user is the LastModifiedBy of the item's first stored value.
            var dataSource = lstValues.GroupBy(g => g.ItemId).Select(lm =>
            {
                var item = lm.FirstOrDefault();

                var columns = cl.ToDictionary(column => column.Name,
                    column =>
                    {
                        var value = Convert.ChangeType(lm.FirstOrDefault(listValue => listValue.ChangeLogColumnId == column.Id)?.ValueTyped, SPColumnTypeMapping.GetType(column.InternalType)) as dynamic;
                        return value;
                    });

                return new ExpressionDataSource()
                {
                    Columns = columns,
                    CurrentSPUser = item?.LastModifiedBy
                };
            }).ToList();

            EvaluateReferencedCalculatedExpressions(dataSource);

        }
    }        
}
