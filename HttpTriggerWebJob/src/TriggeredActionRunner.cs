/*
 * Runs one HTTP-triggered action tree against a SharePoint list and reports whether the run
 * finished without an exception. The caller constructs the runner with the list, placeholder
 * provider and run info, calls SetExecutionContext, and then awaits ExecuteAsync. ExecuteAsync
 * builds a placeholder model that has no item, prepares data-source values and passes everything
 * to ExecuteActionsRunner. It brackets the run with started and completed entries in the history
 * log, and turns a failure inside the action run into telemetry and a false result.
 */
using Microsoft.SharePoint.Client;
using zenririx.CSOM.ColumnDataRetrievers;
using zenririx.PartnerPortal.Connectors.ConnectorData;
using zenririx.SPApps.Common.ServerActions;
using zenririx.SPApps.Common.ServerActions.ActionsOutput;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPApps.Common.ServerActions.Managers;
using zenririx.SPApps.Common.ServerActions.Models;
using zenririx.SPApps.Common.ServerActions.Variables;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.Common.Connectors;
using zenririx.SPNotifications.Common.TriggeringActions;
using zenririx.SPNotifications.Common.TriggeringActions.Logger.TriggeredActions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

internal sealed class TriggeredActionRunner
{
    private TriggeredActionRunInfo _triggeredActionRunInfo;
    private Guid _listId;
    private PlaceHoldersContextsProvider _placeHoldersProvider;
    /// <summary>
    /// Stays null until SetExecutionContext is called; ExecuteAsync reads TenantId from it at once,
    /// so calling ExecuteAsync first throws a NullReferenceException.
    /// </summary>
    private ExecutionContext _executionContext;
    /// <summary>
    /// sets the basic data required for the execution
    /// </summary>
    internal TriggeredActionRunner(Guid listId, PlaceHoldersContextsProvider placeHoldersProvider, TriggeredActionRunInfo triggeredActionRunInfo)
    {
        ListId = listId;
        PlaceHoldersProvider = placeHoldersProvider;
        _triggeredActionRunInfo = triggeredActionRunInfo;
    }

    private Guid ListId
    {
        get => _listId;
        set => _listId = value;
    }

    private PlaceHoldersContextsProvider PlaceHoldersProvider
    {
        get => _placeHoldersProvider;
        set => _placeHoldersProvider = value;
    }

    internal ExecutionContext GetExecutionContext()
    {
        return _executionContext;
    }

    internal void SetExecutionContext(ExecutionContext executionContext)
    {
        _executionContext = executionContext;
    }

    /// <summary>
    /// executes run to get the result of the action runner
    /// </summary>
    internal async Task<bool> ExecuteAsync()
    {
        // Becomes true only after RunAsync returns normally, so every caught failure leaves it
        // false.
        bool result = false;
        // No item or fields are supplied, only the list, tenant, web and solution identifiers, so
        // the model is scoped to the list rather than to an item.
        var modelCtx = new EvaluatePlaceholderModel
        {
            Item = null,
            ListId = ListId,
            Fields = new List<Field>(),
            TenantId = GetExecutionContext().TenantId,
            WebUrl = GetExecutionContext().WebUrl,
            SolutionId = GetExecutionContext().SolutionId,
            PlaceHoldersProvider = PlaceHoldersProvider,
            ColumnDataRetriversProvider = new ColumnDataRetriversProvider()
        };
        var historyLogEntity = _triggeredActionRunInfo.TriggeredActionEntity;

        // History entries are written against the entity carried by the run info.
        IActionHistoryLogger actionHistoryLogger = new TriggeredActionHttpTriggerHistoryLogger(historyLogEntity);

        //log process started in DB
        actionHistoryLogger.LogStarted();

        // The expression list and the variable and output stores start empty for each run. The
        // same context data object goes to both the values manager and the actions runner, so they
        // share variables and outputs.
        var dataSourceContext = new ExpressionsData { PlaceHoldersProvider = modelCtx.PlaceHoldersProvider, Expressions = new List<string>() };
        var actionsExecutionContextData = new ActionsExecutionContextData { Variables = new VariableStorage(), ActionsOutput = new ActionsOutputStorage() };
        var dataSourceExpressionValues = new ActionsDataExpressionValuesManager(dataSourceContext, modelCtx, actionsExecutionContextData);
        // This call and LogStarted run outside the try block, so an exception from either
        // propagates to the caller and LogCompleted is never reached.
        dataSourceExpressionValues.BuildDataSourceValuesForList();

        //Execute Actions
        var rootActions = _triggeredActionRunInfo.ActionsTree;
        var executeActionsRunnerData = new ExecuteActionsRunnerData
        {
            ExecutionContext = _executionContext,
            HistoryLogger = actionHistoryLogger,
            ListItemVersionHandler = null,
            EvaluatePlaceholderModel = modelCtx,
            ExpressionsValuesManager = dataSourceExpressionValues,
            ContextData = actionsExecutionContextData,
            ConnectorDataProvider = new ConnectorDataProvider()
        };
        var executeRunner = new ExecuteActionsRunner(executeActionsRunnerData);

        try
        {
            await executeRunner.RunAsync(rootActions);
            result = true;
        }
        catch(Exception ex)
        {
            // Status is captured while result is still false, so this telemetry always reports
            // "False".
            var context = new Dictionary<string, string>
            {
                { "TenantId", modelCtx?.TenantId.ToString()},
                { "WebUrl", modelCtx?.WebUrl},
                { "SolutionId", modelCtx?.SolutionId.ToString()},
                { "ListId", modelCtx?.ListId.ToString() },
                { "Status", result.ToString() }
            };

            TelemetryLogger.TrackException(ex, context);
        }

        //log process finish in DB
        actionHistoryLogger.LogCompleted();

        // Callers get true for a clean run and false for a run that threw; in both cases the
        // completed entry has already been logged.
        return result;
    }
}
