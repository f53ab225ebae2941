/*
 * Runs one scheduled action from start to finish and records the outcome in the action history,
 * the database and Application Insights. RunAsync builds a cancellation checker for this action's
 * id and hands the action to ActionExecutingConfigRunner, then picks one of three outcomes. A true
 * result marks the action completed; a false result or an exception marks it failed; an
 * ExecutionCancelledException anywhere in the exception chain marks it cancelled and keeps the
 * item position where it stopped. Each database update opens its own UnitOfWork and reads the
 * action again, because it may have been removed in the meantime.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using zenririx.CSOM.ColumnDataRetrievers;
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPApps.Common.ServerActions;
using zenririx.SPApps.Common.ServerUtilities;
using zenririx.SPApps.Common.ServerUtilities.Logger;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.Common.TriggeringActions;
using zenririx.SPNotifications.Common.TriggeringActions.Cancellation;
using zenririx.SPNotifications.Common.TriggeringActions.Logger;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.ScheduledActions;
using zenririx.SPNotifications.DataAccess.Models;
using zenririx.SPNotifications.SAWebJob.Actions;

internal sealed class ScheduledActionRunner
{
    private readonly ScheduledAction _action;

    internal ScheduledActionRunner(ScheduledAction action) => this._action = action;

    internal async Task RunAsync(bool isManual)
    {
        using IActionHistoryLogger actionHistoryLogger = new ScheduledActionHistoryLogger(this._action, isManual);
        // Declared outside the try so that the finally block can dispose it; it stays null if
        // anything before its construction throws, which is why the disposal uses ?.
        ConfigurationsCancellationChecker<Guid> cancellationChecker = default;

        try
        {
            actionHistoryLogger.LogStarted();

            // Write thread pool info to the Application Insights
            var eventProperties = new Dictionary<string, string>
            {
                ["Id"] = _action.Id.ToString(),
                ["IsManual"] = isManual.ToString(),
                ["StartDateTime"] = _action.StartDateTime.ToString(CultureInfo.InvariantCulture),
                ["UtcNow"] = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture)
            };
            TelemetryLogger.LogThreadPoolInfo("ParallelForeachAppExecution_GetThreadInfo", eventProperties);

            var csomProvider = new ColumnDataRetriversProvider();

            var actionInfo = InfoModel.FromJson(this._action.Info);

            var cancellationChecker_ActionsIds = new [] { this._action.Id };
            // The checker gets its run states through this delegate, which asks the repository
            // only about the ids given, here the single id built on the line above.
            Func<UnitOfWork, IEnumerable<Guid>, Dictionary<Guid, ConfigurationRunState>> cancellationChecker_GetRunStates = (db, ids) => db.ScheduledActionsRepository.GetIdsRunStates(ids); 
            // True only when the action is not disabled and its Info JSON does not mark it as
            // disabling; for example, Disabled=false with Disabling=true gives false.
            var cancellationChecker_IsCancelled = !this._action.Disabled && !actionInfo.Disabling;

            cancellationChecker = new ConfigurationsCancellationChecker<Guid>(cancellationChecker_ActionsIds, cancellationChecker_GetRunStates, cancellationChecker_IsCancelled);

            try
            {
                var result = await new ActionExecutingConfigRunner(
                        this._action,
                        new ActionExecutingConfigRunnerConfiguration
                        {
                            RetrievableConfiguration = this._action,
                            Logger = new ScheduledActionLogger(this._action),
                            ColumnDataRetriversProvider = csomProvider
                        },
                        actionHistoryLogger,
                        cancellationChecker)
                    .RunExecutionsAsync();

                // A false result means the runner finished without processing every stage, so it
                // counts as a failure, not a success.
                if (result)
                {
                    // Besides marking the action completed, this clears the stored processed item
                    // position, so the next run starts from the first item.
                    this.MarkAsCompleted();
                    actionHistoryLogger.LogCompleted();

                    // Send info to Application Insight
                    eventProperties = new Dictionary<string, string>
                    {
                        ["Id"] = _action.Id.ToString(),
                        ["IsManual"] = isManual.ToString(),
                        ["StartDateTime"] = _action.StartDateTime.ToString(CultureInfo.InvariantCulture),
                        ["Status"] = "Success"
                    };

                    TelemetryLogger.TrackEvent("ScheduledActionExecution_Completed", eventProperties);
                }
                else
                {
                    const string errorMessage = "Action completed, but not all stages where processed.";
                    actionHistoryLogger.LogFailed(new Exception(errorMessage));
                    // Passing true clears the saved position after an incomplete run, while the
                    // exception path below passes false and keeps the position.
                    await MarkFailedAsync(isManual, errorMessage, true);
                }
            }
            catch (Exception e) when (ExecutionCancelledException.FindIn(e) is { } cancelledException)
            {
                ((BaseActionHistoryLogger)actionHistoryLogger).LogCancelled(cancelledException.Message);
                // The position of the item where execution stopped is stored so that progress is
                // kept; a null position leaves the stored value as it was.
                MarkAsCancelled(cancelledException.InterruptedItemId);

                // Send info to Application Insight
                eventProperties = new Dictionary<string, string>
                {
                    ["Id"] = _action.Id.ToString(),
                    ["IsManual"] = isManual.ToString(),
                    ["StartDateTime"] = _action.StartDateTime.ToString(CultureInfo.InvariantCulture),
                    ["Status"] = "Cancelled"
                };

                TelemetryLogger.TrackEvent("ScheduledActionExecution_Cancelled", eventProperties);
            }
            catch (Exception originalException)
            {
                // If recording the failure throws, the original exception is still sent to
                // telemetry, and then the exception thrown by the recording step is rethrown out
                // of RunAsync.
                try
                {
                    const string errorMessage = "Failed to execute action.";
                    actionHistoryLogger.LogFailed(errorMessage, originalException);
                    // The exception message is appended, and the processed item position is kept
                    // because resetPosition is false.
                    await MarkFailedAsync(isManual, errorMessage + " Message: " + originalException.Message, false);
                }
                catch
                {
                    eventProperties = new Dictionary<string, string>
                    {
                        ["Id"] = _action.Id.ToString(),
                        ["IsManual"] = isManual.ToString(),
                        ["StartDateTime"] = _action.StartDateTime.ToString(CultureInfo.InvariantCulture),
                        ["Message"] = "Failed to execute action.",
                        ["Operation"] = "CreateActionInstanceAndExecute"
                    };

                    TelemetryLogger.TrackException(originalException, eventProperties);

                    throw;
                }

                // Reached only when the failure was recorded without error; the original exception
                // is reported here and is not rethrown, so RunAsync returns normally.
                eventProperties = new Dictionary<string, string>
                {
                    ["Id"] = _action.Id.ToString(),
                    ["IsManual"] = isManual.ToString(),
                    ["StartDateTime"] = _action.StartDateTime.ToString(CultureInfo.InvariantCulture),
                    ["Message"] = "Failed to execute action.",
                    ["Status"] = "Failed"
                };

                TelemetryLogger.TrackException(originalException, eventProperties);
            }
        }
        finally
        {
            // Disposed on every path, including cancellation and the rethrow above.
            cancellationChecker?.Dispose();
        }
    }

    /// <summary>
    /// Reads the current row and, if it still exists, raises the failure count for unattended runs,
    /// optionally clears the position, and marks the action failed.
    /// </summary>
    private async Task MarkFailedAsync(bool isManual, string message, bool resetPosition)
    {
        using var unitOfWork = new UnitOfWork();
        var action = unitOfWork.ScheduledActionsRepository.GetById(this._action.Id);

        // can be null if the action was removed with Remove or SoftRemove
        if (action != null)
        {
            // Manual runs never raise the failure count, so they cannot cause the automatic
            // disable below.
            if (!isManual)
                action.FailureCount += 1;

            if (resetPosition)
                unitOfWork.ScheduledActionsRepository.SetProcessedItemPosition(this._action.Id, default);

            unitOfWork.ScheduledActionsRepository.MarkFailed(action);

            // The disable happens only when the count becomes exactly 10, for example going from 9
            // to 10; a count already above 10 does not trigger it again.
            if (!isManual && action.FailureCount == 10)
            {
                await DisableAsync(action, message);
            }
        }
    }

    /// <summary>
    /// Starts a scheduler through SchedulerProvider and runs the same DisableScheduledAction the
    /// factory builds, passing the failure message along.
    /// </summary>
    private static async Task DisableAsync(ScheduledAction action, string message)
    {
        var scheduler = await SchedulerProvider.StartSchedulerAsync(false);

        await new DisableScheduledAction(scheduler, message).ExecuteAsync(action.Id);
    }

    private void MarkAsCompleted()
    {
        using var unitOfWork = new UnitOfWork();
        unitOfWork.ScheduledActionsRepository.MarkAsCompleted(this._action.Id);
        // The position is cleared together with the completed state, so a later run does not
        // resume from an old position.
        unitOfWork.ScheduledActionsRepository.SetProcessedItemPosition(this._action.Id, default);
    }

    private void MarkAsCancelled(int? itemPosition)
    {
        using var unitOfWork = new UnitOfWork();

        // Re-read in a new UnitOfWork so that the changes apply to the stored row and not to the
        // copy held by the runner.
        var action = @unitOfWork.ScheduledActionsRepository.GetById(this._action.Id);

        // can be null if the action was removed with Remove or SoftRemove
        if (action != null)
        {
            if (itemPosition.HasValue)
                action.ProcessedItemPosition = itemPosition;

            // A cancelled run is recorded through MarkFailed, the same repository call used for
            // failures, with the updated position on the entity.
            unitOfWork.ScheduledActionsRepository.MarkFailed(action);
        }
    }
}
