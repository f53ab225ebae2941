/*
 * Runs one triggered action's actions tree without any list item as context, and reports whether
 * the run succeeded. The constructor stores the list id, the placeholder provider and the run
 * info. The execution context must be supplied through SetExecutionContext before ExecuteAsync,
 * because ExecuteAsync reads the tenant, web URL and solution id from it. ExecuteAsync builds a
 * placeholder model, expression data, and variable and output storages. It wraps them with a
 * history logger in runner data and hands the tree to ExecuteActionsRunner.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerActions;
using zenririx.SPApps.Common.ServerActions.ActionsOutput;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Managers;
using zenririx.SPApps.Common.ServerActions.Models;
using zenririx.SPApps.Common.ServerActions.Variables;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.CSOM.ColumnDataRetrievers;
using zenririx.SPNotifications.Common.TriggeringActions;
using zenririx.SPNotifications.Common.TriggeringActions.Logger.TriggeredActions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

internal sealed class TriggeredActionExecutor
{
	/// <summary>
	/// Run info whose ActionsTree is executed and whose TriggeredActionEntity is given to the
	/// history logger.
	/// </summary>
	private TriggeredActionRunInfo triggeredAction;

	private Guid listId;

	private PlaceHoldersContextsProvider placeHoldersContextsProvider;

	/// <summary>
	/// The constructor leaves this null, and ExecuteAsync dereferences it right away, so
	/// SetExecutionContext has to run first.
	/// </summary>
	private zenririx.SPApps.Common.ServerActions.ExecutionContext executionContext;

	internal TriggeredActionExecutor(Guid listId, PlaceHoldersContextsProvider placeHoldersContextsProvider, TriggeredActionRunInfo triggeredAction)
	{
		SetListId(listId);
		SetPlaceHoldersProvider(placeHoldersContextsProvider);
		this.triggeredAction = triggeredAction;
	}

	private Guid GetListId()
	{
		return listId;
	}

	private void SetListId(Guid value)
	{
		listId = value;
	}

	private PlaceHoldersContextsProvider GetPlaceHoldersProvider()
	{
		return placeHoldersContextsProvider;
	}

	private void SetPlaceHoldersProvider(PlaceHoldersContextsProvider value)
	{
		placeHoldersContextsProvider = value;
	}

	internal zenririx.SPApps.Common.ServerActions.ExecutionContext GetExecutionContext()
	{
		return executionContext;
	}

	internal void SetExecutionContext(zenririx.SPApps.Common.ServerActions.ExecutionContext value)
	{
		executionContext = value;
	}

	internal async Task<bool> ExecuteAsync()
	{
		// Item is null and Fields is empty, so placeholders are evaluated without any list item or
		// field data. A missing execution context throws here, before the try block, and the
		// exception reaches the caller.
		EvaluatePlaceholderModel evalModelDefault = new EvaluatePlaceholderModel()
		{
			Item = null,
			ListId = GetListId(),
			Fields = new List<Field>(),
			TenantId = GetExecutionContext().TenantId,
			WebUrl = GetExecutionContext().WebUrl,
			SolutionId = GetExecutionContext().SolutionId,
			PlaceHoldersProvider = GetPlaceHoldersProvider(),
			ColumnDataRetriversProvider = new ColumnDataRetriversProvider()
		};
		bool executionResult = false;
		IActionHistoryLogger historyLogger = new TriggeredActionHttpTriggerHistoryLogger(triggeredAction.TriggeredActionEntity);
		// Started is logged before the setup steps that can throw. If BuildDataSourceValuesForList
		// or the runner's construction throws, the exception leaves the method and LogCompleted is
		// never reached.
		historyLogger.LogStarted();
		ExpressionsData expressionsData = new ExpressionsData();
		expressionsData.PlaceHoldersProvider = evalModelDefault.PlaceHoldersProvider;
		expressionsData.Expressions = new List<string>();
		var contextData = new ActionsExecutionContextData
		{
			Variables = new VariableStorage(),
			ActionsOutput = new ActionsOutputStorage()
		};
		// The same evalModelDefault and contextData instances are passed both to this manager and
		// to exeRunnerData below.
		var expressionDataManager = new ActionsDataExpressionValuesManager(expressionsData, evalModelDefault, contextData);
		expressionDataManager.BuildDataSourceValuesForList();
		// No list item version handler is supplied, which matches the item-less evaluation model.
		var exeRunnerData = new ExecuteActionsRunnerData
		{
			ExecutionContext = GetExecutionContext(),
			HistoryLogger = historyLogger,
			ListItemVersionHandler = null,
			EvaluatePlaceholderModel = evalModelDefault,
			ExpressionsValuesManager = expressionDataManager,
			ContextData = contextData,
			ConnectorDataProvider = new zenririx.SPNotifications.Common.Connectors.ConnectorDataProvider()
		};
		var actionsTreesData = triggeredAction.ActionsTree;
		var actRunner = new ExecuteActionsRunner(exeRunnerData);
		try
		{
			// The second argument is null. Success means only that RunAsync completed without
			// throwing.
			await actRunner.RunAsync(actionsTreesData, null);
			executionResult = true;
		}
		catch (Exception exception)
		{
			// executionResult is still false here, because it becomes true only after RunAsync
			// returns. So ExecuteResult is always logged as False.
			var dimensions = new Dictionary<string, string>();
			dimensions.Add("TenantId", evalModelDefault?.TenantId.ToString());
			dimensions.Add("WebUrl", evalModelDefault?.WebUrl);
			dimensions.Add("SolutionId", evalModelDefault?.SolutionId.ToString());
			dimensions.Add("ListId", evalModelDefault?.ListId.ToString());
			dimensions.Add("ExecuteResult", executionResult.ToString());

			TelemetryLogger.TrackException(exception, dimensions);
		}
		// Completed is logged after a success and after a caught failure alike. The method then
		// returns true or false instead of throwing.
		historyLogger.LogCompleted();
		return executionResult;
	}
}
