/*
 * Computes an aggregation's values over its target list by running CAML queries on the target
 * column through a batch value loader. CalculateForItems adds the given parent ids to a change-log
 * configuration and runs one calculation for each query view its enumerator yields. Calculate runs
 * one query built from the same configuration model, with no update callback. Both paths end in
 * CalculateValue, which opens a client context for each query and hands every loaded batch to
 * ProcessLoadedItems, together with the update callback and the cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zenririx.SPApps.Common.CamlQuery.CAML;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPApps.Common.CamlQuery.Models;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;
using zenririx.SPNotifications.DataAccess.Repositories.Aggregations.Values;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.CAML;
using zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations.Calculations.DataObjects;
using zenririx.SPNotifications.Common.Providers;
using zenririx.Common.SPAccessProvider.ContextProviders;
using System.Threading;
using System.Globalization;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.BatchValueLoaders;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.BatchValueLoaders.Parameters;
using Microsoft.SharePoint.Client;

internal sealed partial class AggregationValueLoader
{
    #region Private Fields

    /// <summary>
    /// Supplies the Id for repository queries, the TargetListId and TargetColumnName for the CAML
    /// queries, and the input to the client context provider.
    /// </summary>
    private readonly Aggregation aggregation;
    protected readonly IValuesRepository ValuesRepository;

    private readonly ILogger logger;
    private readonly bool forceAggregationCalculation;

    #endregion

    #region Constructor

    /// <summary>
    /// Every dependency is read from the context once here and reused by each later calculation.
    /// </summary>
    internal AggregationValueLoader(AggregationContext parameters)
    {
        this.aggregation = parameters.GetAggregation();
        this.ValuesRepository = parameters.GetValuesRepository();
        this.logger = parameters.GetLogger();
        this.forceAggregationCalculation = parameters.IsEnabled();
    }

    #endregion

    #region Public Methods

    public void CalculateForItems(IEnumerable<int> parentIds, CancellationToken? token)
    {
        // The model has an empty CAML and field name and uses the target column as the lookup
        // name, so the batches filter on that column.
        ChangeLogConfiguration configuration = new ChangeLogConfiguration(this.GetChangeLogCamlConfiguration());

        // ToList enumerates parentIds once, so it must not be null; with no ids the loop below may
        // run no batch.
        parentIds.ToList().ForEach(pid => configuration.AddValue(pid));

        var enumerator = configuration.GetBatchEnumerator();

        var captureList = this.GetCaptureModelList();

        // The null-conditional call skips form updates whenever GetCaptureModelList returns null.
        Action<Dictionary<int, System.Collections.Generic.IList<ListItemFormUpdateValue>>> processItems = values => captureList?.ApplyFormUpdates(values);

        while (enumerator.MoveNext())
        {
            var queryView = enumerator.Current;


            // Each query view becomes its own calculation, which opens and disposes a client
            // context.
            this.CalculateValue(token, queryView.GetCAML(), processItems);
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Builds the repository query for this aggregation and the given parents, then lets the
    /// processor group and reduce it to one value per parent.
    /// </summary>
    private List<ItemAggregationValue> GetValususByParents(int[] parentIds, IAggregationProcessor valuesAccessor)
    {
        var query = this.ValuesRepository.GetQueryByAggregationIdAndParentListItems(this.aggregation.Id, parentIds);

        return valuesAccessor.AggregateItems(query);
    }

    #endregion

    #region Private Methods

    private void CalculateValue(CalculationBatchListItemsParameters batchListItemsParameters, Action<Dictionary<int, System.Collections.Generic.IList<ListItemFormUpdateValue>>> update, CancellationToken? token)
    {
        // A new context is opened for every query and disposed when the loader finishes.
        IContextProvider ccProvider = new ClientContextProvider(this.aggregation, true);

        using (var clientContext = ccProvider.GetContext())
        {
            var loader = new ActionsBatchValueLoader(clientContext, batchListItemsParameters, this.logger);

            // The handler is attached before loading starts, so every batch the loader raises
            // reaches ProcessLoadedItems while the context is still open.
            loader.ProcessItems += (items, values) => this.ProcessLoadedItems(items, values, clientContext, update, token);

            loader.GetAndProcessValues();
        }
    }

    /// <summary>
    /// Each item is matched to its aggregated value by item id, and an item with no match gets
    /// accessor.GetResult() instead. Both are turned into invariant-culture strings, so 1.5 becomes
    /// "1.5" and never "1,5", and a null result becomes an empty string. The same item appearing
    /// twice in items makes Add throw.
    /// </summary>
    private Dictionary<ListItem, object> GetValues(ListItemCollection items, List<ItemAggregationValue> valus, IAggregationProcessor accessor)
    {
        Dictionary<ListItem, object> data = new Dictionary<ListItem, object>();

        foreach (ListItem item in items)
        {
            // Get parent value
            var val = valus.FirstOrDefault(v => v.ItemId == item.Id);

            string result = val != null ? Convert.ToString(val.Value, CultureInfo.InvariantCulture) : Convert.ToString(accessor.GetResult(), CultureInfo.InvariantCulture);

            data.Add(item, result);
        }

        return data;
    }

    /// <summary>
    /// Maps each item to its raw value for fieldName, and throws if an item appears twice.
    /// </summary>
    private Dictionary<ListItem, object> GetValues(ListItemCollection itemCollection, string fieldName)
    {
        Dictionary<ListItem, object> data = new Dictionary<ListItem, object>();

        foreach (ListItem item in itemCollection)
        {
            data.Add(item, item[fieldName]);
        }

        return data;
    }

    /// <summary>
    /// Runs the whole target column as one query and passes a null update callback.
    /// </summary>
    public void Calculate(CancellationToken? token)
    {
        var camlConfiguration = new ActionCamlConfiguration(this.GetChangeLogCamlConfiguration());

        this.CalculateValue(token, camlConfiguration.GetXml(), null);
    }

    /// <summary>
    /// Wraps the CAML in batch parameters for the target list, leaving the last two parameters
    /// null, and passes the token on.
    /// </summary>
    private void CalculateValue(CancellationToken? token, string camlQuery, Action<Dictionary<int, System.Collections.Generic.IList<ListItemFormUpdateValue>>> update)
    {
        var batchListItemsParameters = new CalculationBatchListItemsParameters(
            this.aggregation.TargetListId,
            camlQuery,
            null,
            null);

        this.CalculateValue(batchListItemsParameters, update, token);
    }

    /// <summary>
    /// Shared by both entry points, so the batched and the single query both look up the
    /// aggregation's target column.
    /// </summary>
    private CamlConfigurationModel GetChangeLogCamlConfiguration()
    {
        return new CamlConfigurationModel() { Caml = string.Empty, FieldName = string.Empty, LookupName = this.aggregation.TargetColumnName };
    }

    private ChangeLogColumnUpdater GetCaptureModelList()
    {
        return null;
    }

    #endregion
}
