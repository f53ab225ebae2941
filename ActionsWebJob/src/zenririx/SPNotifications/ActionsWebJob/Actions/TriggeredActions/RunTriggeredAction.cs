/*
 * Runs one queued batch of triggered actions for a single source list. It loads every active
 * triggered action that matches the action's hash and lock, and works out the pending list item
 * version changes through the change log and executions managers. It then runs the action trees of
 * the triggered actions that are allowed to run, and writes success or failure into each one's
 * history. DoInternalWork stores the unit of work and the action in fields that the private
 * helpers read, so those helpers only work after that assignment. Failures while the actions run
 * are caught and logged per triggered action, but errors raised before that point propagate to the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;
using zenririx.SPNotifications.ActionsWebJob.Actions.TriggeredActions.CAML;
using zenririx.SPNotifications.ActionsWebJob.Actions.TriggeredActions.Managers;
using zenririx.CSOM;
using zenririx.CSOM.ColumnDataRetrievers;
using zenririx.SPNotifications.ActionsWebJob.Actions.TriggeredActions.Configuration;
using zenririx.SPApps.Common.ServerAPI;
using zenririx.SPNotifications.Common.TriggeringActions.Exceptions;
using zenririx.SPNotifications.ActionsWebJob.ActionsCancellation;
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPNotifications.ActionsWebJob.Exceptions;
using zenririx.Common.ServiceData.TriggeringActions.TriggeredActions;
using zenririx.SPApps.Common.ServerActions;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPApps.Common.ServerUtilities.Exceptions;
using zenririx.SPNotifications.Common.TriggeringActions;
using zenririx.SPNotifications.Common.TriggeringActions.Cancellation;
using zenririx.SPNotifications.Common.TriggeringActions.Logger.TriggeredActions;
using zenririx.SPNotifications.ActionsWebJob.Actions.TriggeredActions.Executions;
using zenririx.SPNotifications.DataAccess.Repositories.ListValues;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.WebJob;
using zenririx.SPNotifications.Common;
using zenririx.PartnerPortal.Connectors;
using zenririx.SPNotifications.DataAccess.Repositories;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.ValueProviders;
using zenririx.SPApps.Common.ServerExpressions.Expressions;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.TriggeredActions
{
    public partial class RunTriggeredAction : BaseTransactionalAction
    {
        public RunTriggeredAction()
        {
        }

        /// <summary>
        /// Shared with GetListItemVersioningInformer, DeleteListItemVersions and DeleteChangeLog;
        /// both fields are assigned on the first lines of DoInternalWork, before any helper is
        /// called.
        /// </summary>
        UnitOfWork _unitOfWork;
        DataAccess.Entities.Action _action;

        /// <summary>
        /// The wasFailed flag is not read in this method.
        /// </summary>
        public override void DoInternalWork(UnitOfWork unitOfWork, DataAccess.Entities.Action action, bool wasFailed)
        {
            _action = action;
            _unitOfWork = unitOfWork;

            // Runs before anything is read, with the current action passed as the one to keep, so
            // the work below happens under this action alone.
            _unitOfWork.ActionsRepository.DeleteAllActionsByHashExcept(action);

            // GetListItemVersioningInformer throws on an empty result, so First below always has
            // an item; the first item's change log, web URL and target list settings are used for
            // the whole batch.
            var taList = GetListItemVersioningInformer();
            var ta = taList.First();
            var changeLog = ta.ChangeLog;

            Logger = new TriggeredActionsLogger(ta);

            var taVersionChangesProvider
                = new TriggeredActionsChangeLogManager(
                    changeLog,
                    ta.WebUrl,
                    _unitOfWork,
                    Logger,
                    taList.Any(t => t.UpdateDateRequested ?? false));

            var columnDataRetriversProvider = new ColumnDataRetriversProvider();
            var runTAActionConfiguration
                = new RunTriggeredActionActionConfiguration(ta)
                {
                    ChangeLog = changeLog,
                    Logger = Logger,
                    Action = action
                };

            // The configuration comes from the change log manager and carries the IDs of stored
            // version values to remove before executions are computed.
            var taChangeLogConfiguration = taVersionChangesProvider.GetCurrentConfiguration(runTAActionConfiguration);

            DeleteListItemVersions(taChangeLogConfiguration.IDsForDelete, ta.ChangeLog.Id);

            var manager = new ExecutionsManager(Logger, _unitOfWork);

            // Combines the trigger flags of all items so executions are computed once for every
            // kind of trigger. Example: items with Trigger 1 and 2 give taTriggers 3.
            TriggerType taTriggers = 0;

            foreach (var taItem in taList)
            {
                taTriggers |= taItem.Trigger;
            }

            var taVersionChangesCollection = manager.GetExecutions(
                taChangeLogConfiguration,
                    new ItemVersionValueProviderConfiguration()
                    {
                        ChangeLog = ta.ChangeLog,
                        ListUrl = ta.TargetListUrl,
                        TenantId = ta.TenantId,
                        ListId = ta.TargetListId
                    },
                ta,
                taTriggers);

            // With no executions nothing runs or is logged here, and control goes straight to
            // saving the last changes.
            if (taVersionChangesCollection.Any())
            {
                var intializationNotCompletedTriggeredActionData = new List<TriggeredAction>();
                foreach (var taItem in taList)
                {
                    // An item is handled only when its trigger flags share at least one bit with
                    // some execution's trigger; other items are neither run nor written to
                    // history.
                    if (taVersionChangesCollection.Any(tavcc => (tavcc.Value.Trigger & taItem.Trigger) != 0))
                    {
                        var initInfoModel = InfoModel.FromJson(taItem.Info);
                        // An item runs when its info is null or initialization is completed, and
                        // it is neither disabling nor disabled. Such items go into the list at 104
                        // and skip the history logging below.
                        if (initInfoModel == null || initInfoModel.InitializationCompleted)
                        {
                            if ((initInfoModel == null || !initInfoModel.Disabling) && !taItem.Disabled)
                            {
                                intializationNotCompletedTriggeredActionData.Add(taItem);
                                continue;
                            }
                        }

                        var taHistoryLogger = new TriggeredActionHistoryLogger(taItem);

                        // Reaching this point with Disabled false means initInfoModel is not null,
                        // because a null info with Disabled false was added above. The first
                        // matching case sets the reason, checked in order: Disabled, Disabling,
                        // HasErrors, initialization not completed.
                        string reason = string.Empty;
                        if (taItem.Disabled)
                        {
                            reason = Resources.TriggeredActionsResource.SkipedInDisabledMessage;
                        }
                        else if (initInfoModel.Disabling)
                        {
                            reason = Resources.TriggeredActionsResource.SkipedInDisablingMessage;
                        }
                        else if (initInfoModel.HasErrors)
                        {
                            reason = initInfoModel.Error;
                        }
                        else if (!initInfoModel.InitializationCompleted)
                        {
                            reason = Resources.TriggeredActionsResource.SkipedInitializationNotCompletedMessage;
                        }

                        // An empty reason, for example HasErrors with an empty Error text, falls
                        // back to the default skip message.
                        var message = string.IsNullOrEmpty(reason) ?
                            Resources.TriggeredActionsResource.SkipedRunTriggeredActionDefaultMessage :
                            (Resources.TriggeredActionsResource.SkipedRunTriggeredActionMessage + reason);

                        taHistoryLogger.LogFailed(new Exception(message));
                    }
                }

                if (zenririx.SPNotifications.Common.CollectionHelper.HasContent(intializationNotCompletedTriggeredActionData))
                {
                    // Each run info carries the action tree built from the item's executing
                    // configurations and keeps the entity, so history loggers can find it later by
                    // Id.
                    var taRunInfoList
                        = intializationNotCompletedTriggeredActionData
                            .Select(inctad => new TriggeredActionRunInfo(inctad.WebUrl, inctad.TargetListId, inctad.Id) { Trigger = inctad.Trigger, ActionsTree = GetBaseActionsData(inctad), TriggeredActionEntity = inctad })
                            .ToList();
                    var listId = ta.TargetListId;

                    var configurationsRunnerConfiguration = new ActionExecutingConfigRunnerConfiguration()
                    {
                        RetrievableConfiguration = ta,
                        Logger = Logger,
                        ColumnDataRetriversProvider = columnDataRetriversProvider
                    };

                    // Watches the run states of the runnable triggered action IDs. When one is
                    // cancelled, the callback logs the event, writes the failure to that item's
                    // history with the reason, and calls DisableTriggeredAction for it.
                    using (var configurationCancellationChecker = new ConfigurationsCancellationChecker<int>(intializationNotCompletedTriggeredActionData.Select(i => i.Id), (uow, ids) => uow.GetActiveConfigurationRunStates(ids), true, (triggeredActionId, reason) =>
                    {
                        // The ID always comes from the same list the checker was built from, so
                        // First finds a match.
                        var triggeredActionData = intializationNotCompletedTriggeredActionData.First(i => i.Id == triggeredActionId);

                        ApplicationEventSource.Log.TriggeredActionNotAllowedError(message: "Trigger actions execution cancelled.", exceptionType: "ActionExecutionCancellation", triggeredActionId: triggeredActionId, reason: reason);
                        var taHistoryLogger = new TriggeredActionHistoryLogger(triggeredActionData);
                        taHistoryLogger.LogFailed(new DisallowedActionRecalculationException(reason.ToString()));

                        DisableTriggeredAction(triggeredActionData);
                    }))
                    {

                        // Sent to telemetry as "Script compiled"; it stays false when the runner
                        // throws before returning.
                        var conditionResult = false;
                        try
                        {
                            // Blocks until the async runner finishes; GetAwaiter().GetResult()
                            // rethrows the original exception rather than an AggregateException,
                            // so the typed catch below can match it.
                            conditionResult = new TriggeredActionsActionExecutingConfigRunner(taRunInfoList, taVersionChangesCollection, configurationsRunnerConfiguration, listId, unitOfWork, configurationCancellationChecker)
                                .RunExecutionsAsync().ConfigureAwait(false).GetAwaiter().GetResult();

                            // Success is recorded for every run info once the runner returns, one
                            // event and one history entry per triggered action.
                            taRunInfoList.ForEach(taRunInfo =>
                            {
                                ApplicationEventSource.Log.ActionExecutionSuccess(actionType: action.ActionType.ToString(), dbActionId: _action.Id);

                                var taHistoryLoggerForSuccess = new SuccessTriggeredActionHistoryLogger(intializationNotCompletedTriggeredActionData.First(candidate => candidate.Id == taRunInfo.TriggeredActionId));
                                taHistoryLoggerForSuccess.LogSucceeded();
                            });

                            TelemetryLogger.TrackEvent("TriggeredActionSuccess", new Dictionary<string, string>
                            {
                                { "Source list id", listId.ToString() },
                                { "Script compiled", conditionResult.ToString() }
                            });
                        }
                        catch (ListItemVersioningException lex)
                        {
                            taRunInfoList.ForEach(taRunInfo =>
                            {
                                // A 404 on the wrapped exception is taken to mean the source list
                                // no longer exists. That case is logged as not allowed, and
                                // history gets an unprefixed message through the two-argument
                                // exception constructor.
                                var isListNotExistException = ExceptionHelpers.IsHttpExceptionWasThrown(lex.OriginalException, System.Net.HttpStatusCode.NotFound);

                                if (isListNotExistException)
                                {
                                    ApplicationEventSource.Log.TriggeredActionNotAllowedError(
                                        webUrl: taRunInfo.WebUrl,
                                        listId: taRunInfo.ListId,
                                        sourceWebUrl: taRunInfo.WebUrl,
                                        sourceListId: taRunInfo.ListId,
                                        actionId: action.Id.ToString(),
                                        actionType: action.ActionType.ToString(),
                                        triggeredActionId: taRunInfo.TriggeredActionId,
                                        exception: lex.GetFormatException(),
                                        additionalMessage: "Trigger action removed. List item versioning exception (list not exist)."
                                    );

                                    var taHistoryLogger = new TriggeredActionHistoryLogger(intializationNotCompletedTriggeredActionData.FirstOrDefault(candidate => candidate.Id == taRunInfo.TriggeredActionId));
                                    taHistoryLogger.LogFailed(
                                        new DisallowedActionRecalculationException($"List {taRunInfo.ListId} not exists", lex));
                                }
                                else
                                {
                                    // The ID returned for the versioning error is passed to
                                    // TriggeredActionError as both parent message ID and exception
                                    // ID, which links the two log entries.
                                    var exceptionId = ApplicationEventSource.Log.ListItemVersioningError(exception: lex.GetFormatException(), sourceListId: lex.ListId, sourceWebUrl: lex.WebUrl, webUrl: taRunInfo.WebUrl, additionalMessage: lex.Message, versionType: lex.VersionType.ToString(), targetFieldId: listId.ToString(), expressionType: ta.GetCalculationType().ToString(), actionId: action.Id.ToString(), quotaExceededType: ExceptionHelpers.GetQuotaExceededType(lex)?.ToString(), quotaThresholdType: ExceptionHelpers.GetQuotaThresholdType(lex)?.ToString());

                                    ApplicationEventSource.Log.TriggeredActionError(
                                        webUrl: taRunInfo.WebUrl,
                                        listId: taRunInfo.ListId,
                                        sourceWebUrl: taRunInfo.WebUrl,
                                        sourceListId: taRunInfo.ListId,
                                        actionId: action.Id.ToString(),
                                        actionType: action.ActionType.ToString(),
                                        triggeredActionId: taRunInfo.TriggeredActionId,
                                        parentExceptionMessageId: exceptionId.ToString(),
                                        exceptionId: exceptionId,
                                        exception: lex
                                     );

                                    var taHistoryLogger = new TriggeredActionHistoryLogger(intializationNotCompletedTriggeredActionData.FirstOrDefault(candidate => candidate.Id == taRunInfo.TriggeredActionId));
                                    taHistoryLogger.LogFailed(lex);

                                    // Adds the web URL, lower-cased, as an informational history
                                    // line after the failure entry.
                                    taHistoryLogger.LogMessageToHistory(
                                        $"WebUrl: {taRunInfo.WebUrl.ToLower()}",
                                        TraceMessageLevel.Info,
                                        Resources.TriggeredActionsResource.HistoryTitle,
                                        taRunInfo.TriggeredActionId
                                    );
                                }
                            });
                        }
                        catch (Exception ex)
                        {
                            // The catch for any other exception reports the target list of the
                            // first triggered action as the source and VersionType.Last as the
                            // version type, since no versioning details are available.
                            taRunInfoList.ForEach(taRunInfo =>
                            {
                                var exceptionId = ApplicationEventSource.Log.ListItemVersioningError(exception: ex.GetFormatException(), sourceListId: ta.TargetListId, sourceWebUrl: ta.TargetWebUrl, webUrl: taRunInfo.WebUrl, versionType: VersionType.Last.ToString(), targetFieldId: listId.ToString(), expressionType: ta.GetCalculationType().ToString(), actionId: action.Id.ToString());

                                ApplicationEventSource.Log.TriggeredActionError(
                                    webUrl: taRunInfo.WebUrl,
                                    listId: taRunInfo.ListId,
                                    sourceWebUrl: taRunInfo.WebUrl,
                                    sourceListId: taRunInfo.ListId,
                                    actionId: action.Id.ToString(),
                                    actionType: action.ActionType.ToString(),
                                    triggeredActionId: taRunInfo.TriggeredActionId,
                                    parentExceptionMessageId: exceptionId.ToString(),
                                    exceptionId: exceptionId,
                                    exception: ex
                                 );

                                var taHistoryLogger = new TriggeredActionHistoryLogger(intializationNotCompletedTriggeredActionData.FirstOrDefault(candidate => candidate.Id == taRunInfo.TriggeredActionId));
                                taHistoryLogger.LogFailed(ex);
                            });

                            // One telemetry exception is tracked for the whole batch, after the
                            // per-item logging.
                            TelemetryLogger.TrackException(ex, new Dictionary<string, string>()
                            {
                                { "ExceptionType", "RunTriggeredActionException" },
                                { "Message", "Something went wrong while trying to execute trigger actions." },
                                { "Source list id", listId.ToString() },
                                { "Script compiled", conditionResult.ToString() }
                            });
                        }
                    }
                }
            }

            // Both steps below run whether or not anything executed, and after a caught failure in
            // the runner. An exception thrown earlier in this method skips them.
            if (taVersionChangesProvider != null)
            {
                taVersionChangesProvider.SaveLastChanges();
            }

            DeleteChangeLog(changeLog);
        }

        /// <summary>
        /// The source list ID is parsed from the action hash, and the source list from the lock
        /// value of the first lock. The method throws when the lock format is invalid or no active
        /// triggered actions are found.
        /// </summary>
        List<TriggeredAction> GetListItemVersioningInformer()
        {
            var sourceListId = ActionIdentityProvider.ParseListIdFromActionHashRunTA(_action.Hash);
            var lockId = _action.Locks.First().Value;
            if (!ActionIdentityProvider.TryParseLockId(lockId, out var sourceWebId, out var sourceListIdFromLock))
            {
                throw new Exception(Resources.TriggeredActionsResource.InvalidFormatOfLockId + lockId);
            }
            var tavInformer = _unitOfWork.TriggeredActionsRepository.GetActiveByListId(sourceListId, sourceListIdFromLock)
                                                                    .ToList();
            if (!zenririx.SPNotifications.Common.CollectionHelper.HasContent(tavInformer))
            {
                throw new Exception(Resources.TriggeredActionsResource.TriggeredActionsNotFoundError + sourceListId);
            }

            return tavInformer;
        }

        /// <summary>
        /// Does nothing for an empty ID list. Otherwise it loads the stored values of this change
        /// log with those item IDs, deletes each one and saves once.
        /// </summary>
        void DeleteListItemVersions(List<int> listValuryIDs, int changeLogId)
        {
            var listValuesRepository = _unitOfWork.ListItemVersionValuesRepository;
            if (listValuryIDs.Count > 0)
            {
                listValuesRepository.GetByChangeLogAndItemIds(changeLogId, listValuryIDs).ForEach(lstv => _unitOfWork.ListItemVersionValuesRepository.Delete(lstv));
                _unitOfWork.Save();
            }
        }

        /// <summary>
        /// Removes the values marked for deletion under this change log and saves; the change log
        /// entity itself is not changed here.
        /// </summary>
        void DeleteChangeLog(ChangeLog changeLog)
        {
            _unitOfWork.ListItemVersionValuesRepository.DeleteMarkedValues(changeLog.Id);
            _unitOfWork.Save();
        }

        /// <summary>
        /// Flattens the executing configurations into ActionInfo records of id, configuration,
        /// parent ID and order, and BuildActionsTree links them into a tree.
        /// </summary>
        List<zenririx.SPApps.Common.ServerActions.Actions.BaseActionData> GetBaseActionsData(TriggeredAction ta)
        {
            var actionsData =
                ta.ExecutingConfigurations.Select(etci =>
                        new zenririx.SPApps.Common.ServerActions.ActionInfo(etci.Id, etci.ActionConfigurationInfo, etci.ParentActionId, etci.Order))
                        .ToList();

            return ActionTypesProvider.BuildActionsTree(actionsData);
        }
    }
}
