/*
 * Runs one queued action for all triggered actions that are active on a source list.
 * DoInternalWork stores the unit of work and action, removes other queued actions with the same
 * hash, and loads the list's triggered actions. The change log manager computes the current
 * configurations, and version values of dropped items are flagged as ignored. Executions are built
 * for the combined trigger flags of the group. Triggered actions that have executions but are
 * disabled, disabling or not initialized are logged as failed, and the rest run together through
 * the executing config runner. Last changes are then saved and marked version values deleted,
 * whether or not any execution ran.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zenririx.Common.ServiceData.Calculations;
using zenririx.Common.ServiceData.TriggeringActions.TriggeredActions;
using zenririx.PartnerPortal.Connectors.DataModel;
using zenririx.PartnerPortal.Connectors.Webhooks.Models;
using zenririx.SPApps.Common.ServerActions;
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPApps.Common.ServerAPI.Providers;
using zenririx.SPApps.Common.ServerUtilities.Exceptions;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.ValueProviders;
using zenririx.SPNotifications.ActionsWebJob.Actions.TriggeredActions.CAML;
using zenririx.SPNotifications.ActionsWebJob.Actions.TriggeredActions.Configuration;
using zenririx.SPNotifications.ActionsWebJob.Actions.TriggeredActions.Executions;
using zenririx.SPNotifications.ActionsWebJob.Actions.TriggeredActions.Managers;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.Common.TriggeringActions;
using zenririx.SPNotifications.Common.TriggeringActions.Logger.TriggeredActions;
using zenririx.CSOM.ColumnDataRetrievers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;
using zenririx.SPNotifications.DataAccess.Repositories.ListValues;
using Action = zenririx.SPNotifications.DataAccess.Entities.Action;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.TriggeredActions
{
    /// <summary>
    /// Run triggered action.
    /// </summary>
    public class RunTriggeredAction : BaseTransactionalAction
    {
        private UnitOfWork unitOfWork;
        private Action action;

        /// <summary>
        /// Do work.
        /// </summary>
        /// <param name="unitOfWork">Object for save.</param>
        /// <param name="action">Action for perform.</param>
        /// <param name="wasFailed">Run if was failed.</param>
        public override void DoInternalWork(UnitOfWork unitOfWork, Action action, bool wasFailed)
        {
            // The fields must be set first, because GetTriggeredActions and the delete helpers
            // read them.
            UnitOfWork       = unitOfWork;
            Action           = action;

            // Removes queued actions that share this action's hash, keeping this one, before any
            // work starts.
            UnitOfWork.ActionsRepository.DeleteAllActionsByHashExcept(action);

            // Never empty here, because GetTriggeredActions throws when no active triggered action
            // exists. The first one supplies the change log, web URL, list ids and logger context
            // used for the whole group.
            var triggeredActions = GetTriggeredActions();
            var triggeredAction  = triggeredActions.First();
            var changeLog        = triggeredAction.ChangeLog;
            var webUrl           = triggeredAction.WebUrl;
            // True if at least one triggered action's change log has columns; the manager takes
            // this as a parameter.
            var hasChangeLogColumns = triggeredActions.Any(ta => ta.ChangeLog.ChangeLogColumns.Any());

            Logger = new TriggeredActionsLogger(triggeredAction);

            var triggeredActionsChangeLogManager = new TriggeredActionsChangeLogManager(
                changeLog, webUrl, unitOfWork, Logger, hasChangeLogColumns);

            var columnDataRetriversProvider = new ColumnDataRetriversProvider();

            var configurationParameters = new RunTriggeredActionActionConfiguration(triggeredAction)
            {
                ChangeLog = changeLog,
                Logger    = Logger,
                Action    = action
            };

            var actionConfigurations = triggeredActionsChangeLogManager.GetCurrentConfiguration(configurationParameters);

            // IDsForDelete holds item ids from the current configuration; their version values
            // under this change log are flagged as ignored.
            DeleteConfigurationsWithoutActions(actionConfigurations.IDsForDelete, triggeredAction.ChangeLog.Id);

            var executionsManager = new ExecutionsManager(Logger, UnitOfWork);

            // ORs every trigger into one value so executions cover all of them, e.g. triggers with
            // flags 1 and 4 combine to 5.
            var triggerType = default(TriggerType);

            foreach (var currentTriggeredAction in triggeredActions)
                triggerType |= currentTriggeredAction.Trigger;

            var itemVersionValueProviderConfiguration = new ItemVersionValueProviderConfiguration
            {
                ChangeLog = triggeredAction.ChangeLog,
                ListUrl   = triggeredAction.TargetListUrl,
                TenantId  = triggeredAction.TenantId,
                ListId    = triggeredAction.TargetListId
            };

            var executions = executionsManager.GetExecutions(
                actionConfigurations, 
                itemVersionValueProviderConfiguration, 
                triggeredAction, 
                triggerType);

            // Executions are keyed by triggered action id. A triggered action with no execution is
            // skipped and gets neither a run nor a failure log.
            if (executions.Any())
            {
                // Collects the triggered actions that go on to run, despite the variable's name.
                var ignoredBecauseAllowDeleteTriggeredActions = new List<TriggeredAction>();

                foreach (var ta in triggeredActions)
                {
                    if (!executions.Any(exec => exec.Key == ta.Id)) continue;

                    var calcInfo = InfoModel.FromJson(ta.Info);
                    // A triggered action runs when it is not disabled and either has no
                    // calculation info or has finished initialization without disabling. Every
                    // other triggered action is logged as failed below.
                    if ((calcInfo == null || calcInfo.InitializationCompleted && !calcInfo.Disabling) && !ta.Disabled)
                    {
                        ignoredBecauseAllowDeleteTriggeredActions.Add(ta);
                        continue;
                    }

                    IActionHistoryLogger monitor = new TriggeredActionHistoryLogger(ta);
                    var detailMessageExc = string.Empty;

                    // The when clauses dereference calcInfo safely: a null calcInfo with Disabled
                    // false already went to the run list. Checks run in order: disabled,
                    // disabling, errors, then not initialized.
                    switch (ta.Disabled)
                    {
                        case true:
                            detailMessageExc = CalculationsActionsMessages.TriggeredActionDisabled;
                            break;
                        case false when calcInfo.Disabling:
                            detailMessageExc = CalculationsActionsMessages.TriggeredActionDisabling;
                            break;
                        case false when calcInfo.HasErrors:
                            detailMessageExc = calcInfo.Error;
                            break;
                        case false when !calcInfo.InitializationCompleted:
                            detailMessageExc = CalculationsActionsMessages.TriggeredActionNotInitialized;
                            break;
                    }

                    // Falls back to the generic deleted-or-failed text when no detail was chosen;
                    // otherwise the detail follows the fixed prefix.
                    var logMsg = string.IsNullOrEmpty(detailMessageExc)
                        ? CalculationsActionsMessages.TriggeredActionDeletedOrFailed
                        : $"{CalculationsActionsMessages.UnableToCreateExecutionDetailMessage}{detailMessageExc}";

                    monitor.LogFailed(new Exception(logMsg));
                }

                if (ignoredBecauseAllowDeleteTriggeredActions.Any())
                {
                    // Each run info carries the action tree built from that triggered action's
                    // executing configurations.
                    var triggeredActionsRunInfo = ignoredBecauseAllowDeleteTriggeredActions
                        .Select(ta =>
                            new TriggeredActionRunInfo(ta.Id, ta.TargetWeb, ta.TargetListUrl, GetActions(ta))
                        )
                        .ToList();

                    var sourceListId = triggeredAction.TargetListId;

                    var actionExecutingConfigRunnerConfiguration =
                        new ActionExecutingConfigRunnerConfiguration
                        {
                            RetrievableConfiguration = triggeredAction,
                            Logger                   = Logger,
                            ColumnDataRetriversProvider = columnDataRetriversProvider
                        };

                    var hasChanges = false;
                    try
                    {
                        // Blocks this thread until every execution finishes. hasChanges is
                        // reported to telemetry on success and on general failure.
                        hasChanges = new TriggeredActionsActionExecutingConfigRunner(
                                triggeredActionsRunInfo,
                                executions,
                                actionExecutingConfigRunnerConfiguration,
                                sourceListId,
                                unitOfWork
                                )
                            .RunExecutionsAsync()
                            .ConfigureAwait(false)
                            .GetAwaiter()
                            .GetResult();

                        triggeredActionsRunInfo.ForEach(x => x.LogFinished());
                        
                        TelemetryLogger.TrackEvent("RunTriggeredAction", new Dictionary<string, string>
                        {
                            { "SourceListId", sourceListId.ToString() },
                            { "HasChanges", hasChanges.ToString() }
                        });
                    }
                    catch (ListItemVersioningException ciVersioningEx)
                    {
                        triggeredActionsRunInfo
                            .ForEach(x => x.LogInformation(ciVersioningEx.Message));
                    }
                    catch (Exception ex)
                    {
                        triggeredActionsRunInfo
                            .ForEach(x => x.LogFailed(ex));
                        TelemetryLogger.TrackException(ex, new Dictionary<string, string>
                        {
                            { "ProcessingState", "Run Triggered Action" },
                            { "CodeSquad", "Changefirst" },
                            { "SourceListId", sourceListId.ToString() },
                            { "HasChanges", hasChanges.ToString() }
                        });
                    }
                }
            }

            // Runs even when nothing executed, so the manager's latest state is always persisted.
            triggeredActionsChangeLogManager?.SaveLastChanges();

            // Deletes the version values marked for removal under this change log and saves.
            DeleteUnusedConfigurations(changeLog);
        }

        /// <summary>
        /// The source list id comes from the action hash, and the web URL comes from the first
        /// lock. An unparsable lock or an empty result throws with the offending value appended; an
        /// action without locks fails in First.
        /// </summary>
        private List<TriggeredAction> GetTriggeredActions()
        {
            var sourceListId = ActionIdentityProvider.ParseListIdFromActionHashRunTA(Action.Hash);

            var lockValue = Action.Locks.First().Value;
            var parsedLockInfo = ActionIdentityProvider.TryParseLockId(lockValue, out var lockListId, out var lockWebUrl);

            if (!parsedLockInfo) throw new Exception(CommonActionDataMessages.ActionLockWrongFormat + lockValue);

            var triggeredActions = unitOfWork.TriggeredActionsRepository.GetActiveByListId(sourceListId, lockWebUrl).ToList();

            if (!triggeredActions.Any()) throw new Exception(CommonActionDataMessages.TriggeredActionNotFound + sourceListId);

            return triggeredActions;
        }

        private void DeleteConfigurationsWithoutActions(List<int> IDsForDelete, int changeLogId)
        {
            var versionValuesRepository = unitOfWork.ListItemVersionValuesRepository;

            // Nothing is loaded or saved when the list is empty. Matching rows are kept but
            // flagged IsIgnored rather than removed.
            if (IDsForDelete.Count > 0)
            {
                var versionsForDelete = versionValuesRepository
                    .GetByChangeLogAndItemIds(changeLogId, IDsForDelete);

                versionsForDelete.ForEach(x => x.IsIgnored = true);

                unitOfWork.Save();
            }
        }

        /// <summary>
        /// Deletes the marked list item version values.
        /// </summary>
        /// <param name="changeLog">Change log whose marked version values are deleted</param>
        private void DeleteUnusedConfigurations(ChangeLog changeLog)
        {
            var versionValuesRepository = unitOfWork.ListItemVersionValuesRepository;
            versionValuesRepository.DeleteMarkedValues(changeLog.Id);
            unitOfWork.Save();
        }

        private List<BaseActionData> GetActions(TriggeredAction triggeredAction)
        {
            // Executing configurations are cast to ActionInfo and assembled into the tree shape
            // that the runner takes.
            var executingConfigurations = triggeredAction.ExecutingConfigurations.ToList();

            return ActionTypesProvider.BuildActionsTree(executingConfigurations.Select(x=>(ActionInfo) x).ToList());
        }

        private UnitOfWork UnitOfWork
        {
            get
            {
                return unitOfWork;
            }
            set
            {
                unitOfWork = value;
            }
        }

        private Action Action
        {
            get
            {
                return action;
            }
            set
            {
                action = value;
            }
        }
    }
}
