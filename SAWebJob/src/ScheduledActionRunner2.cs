/*
 * Runs one scheduled action once and records the outcome in the database, in the action's history
 * and in telemetry. RunAsync opens a history logger, hands the actual work to
 * ScheduledActionRunner, and then either marks the action completed or records a failure.
 * RecordFailureAsync raises the stored failure count, except on retries, and passes the action to
 * DisableScheduledAction once the count reaches the limit, using the shared scheduler from
 * SchedulerProvider. Each database step opens its own UnitOfWork.
 */
using zenririx.CSOM.ColumnDataRetrievers;
using zenririx.SPApps.Common.ServerActions;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.Common.TriggeringActions;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.ScheduledActions;
using zenririx.SPNotifications.SAWebJob;
using zenririx.SPNotifications.SAWebJob.Actions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

internal sealed class ScheduledActionRunner2
{
    /// <summary>
    /// Disabling happens only when the stored count equals this value exactly: a count of 9 that
    /// becomes 10 triggers it, but later increments past 10 do not.
    /// </summary>
    private const int MaxNumberOfFailuresBeforeDisabling = 10;

    private readonly ScheduledAction _scheduledAction;

    internal ScheduledActionRunner2(ScheduledAction scheduledAction)
    {
        _scheduledAction = scheduledAction;
    }

    internal async Task RunAsync(bool isRetry)
    {
        using IActionHistoryLogger actionHistoryLogger = new ScheduledActionHistoryLogger(_scheduledAction, isRetry);
        // The history logger declared with using above is disposed when RunAsync exits, after
        // whichever success or failure path below has logged through it.
        actionHistoryLogger.LogStarted();

        TelemetryLogger.LogThreadPoolInfo($"{nameof(ScheduledActionRunner2)}.{nameof(RunAsync)}", new Dictionary<string, string>() {
            { "scheduledActionId", _scheduledAction.Id.ToString() },
            { nameof(isRetry), isRetry.ToString() },
            { "startTime", _scheduledAction.StartDateTime.ToString(CultureInfo.InvariantCulture) },
            { "CurrentDateTime", DateTime.UtcNow.ToString(CultureInfo.InvariantCulture) }
        });

        var columnDataRetriversProvider = new ColumnDataRetriversProvider();

        try
        {
            var actionExecutingRunnerConfiguration = new ActionExecutingConfigRunnerConfiguration
            {
                RetrievableConfiguration = _scheduledAction,
                Logger = new ScheduledActionLogger(_scheduledAction),
                ColumnDataRetriversProvider = columnDataRetriversProvider
            };

            // A true or false result chooses between completion and a counted failure, while an
            // exception thrown from the executions goes to the catch block instead.
            bool isExecuted = await new ScheduledActionRunner(_scheduledAction, actionExecutingRunnerConfiguration, actionHistoryLogger)
                        .RunExecutionsAsync();

            if (isExecuted)
            {
                this.MarkAsCompleted();
                actionHistoryLogger.LogCompleted();

                TelemetryLogger.TrackEvent($"To SA Job - {nameof(ScheduledActionRunner2)}.{nameof(RunAsync)}", new Dictionary<string, string>{
                    { "scheduledActionId", _scheduledAction.Id.ToString() },
                    { nameof(isRetry), isRetry.ToString() },
                    { "startTime", _scheduledAction.StartDateTime.ToString(CultureInfo.InvariantCulture) },
                    { "Result", "Executed scheduled action" },
                });
            }
            else
            {
                // A false result is recorded as a failure that also resets the processed item
                // position, unlike the exception path, which passes false for resetPosition.
                var message = "Unexpected condition";

                actionHistoryLogger.LogFailed(new Exception(message));

                await this.RecordFailureAsync(isRetry, message, true);
            }
        }
        catch (Exception ex)
        {
            try
            {
                actionHistoryLogger.LogFailed("Processing scheduled action failed", ex);

                // isRetry is passed as skipFailureCount, so a failing retry is marked failed
                // without raising the failure count.
                await this.RecordFailureAsync(isRetry, $"Unexpected error occurred :{ex.Message}", false);
            }
            catch
            {
                TelemetryLogger.TrackException(ex, new Dictionary<string, string>
                {
                    { "scheduledActionId", _scheduledAction.Id.ToString() },
                    { nameof(isRetry), isRetry.ToString() },
                    { "startTime", _scheduledAction.StartDateTime.ToString(CultureInfo.InvariantCulture) },
                    { "Message", "Processing scheduled action failed" },
                    { "Details", "Recording the failure failed" }
                });

                // This rethrows the exception raised while recording the failure, not the original
                // one, which only went to telemetry above.
                throw;
            }

            TelemetryLogger.TrackException(ex, new Dictionary<string, string>
            {
                { "scheduledActionId", _scheduledAction.Id.ToString() },
                { nameof(isRetry), isRetry.ToString() },
                { "startTime", _scheduledAction.StartDateTime.ToString(CultureInfo.InvariantCulture) },
                { "Message", "Processing scheduled action failed" },
                { "Result", "Failure recorded" }
            });
        }
    }

    /// <summary>
    /// Completion also sets the processed item position, the same repository call that the
    /// false-result failure path makes through RecordFailureAsync.
    /// </summary>
    private void MarkAsCompleted()
    {
        using var unitOfWork = new UnitOfWork();

        unitOfWork.ScheduledActionsRepository.MarkAsCompleted(_scheduledAction.Id);
        unitOfWork.ScheduledActionsRepository.SetProcessedItemPosition(_scheduledAction.Id);
    }

    /// <summary>
    /// Returns without doing anything when the action is no longer in the database, so nothing is
    /// counted, marked or disabled.
    /// </summary>
    private async Task RecordFailureAsync(bool skipFailureCount, string message, bool resetPosition)
    {
        using var unitOfWork = new UnitOfWork();

        bool countFailure = !skipFailureCount;
        var entryFromDb = unitOfWork.ScheduledActionsRepository.GetById(_scheduledAction.Id);

        if (entryFromDb == null)
        {
            return;
        }

        if (countFailure)
        {
            entryFromDb.FailureCount += 1;
        }

        if (resetPosition)
        {
            unitOfWork.ScheduledActionsRepository.SetProcessedItemPosition(_scheduledAction.Id);
        }

        unitOfWork.ScheduledActionsRepository.MarkFailed(entryFromDb);

        // The check repeats countFailure, so a retry never triggers disabling, even when the
        // stored count already equals the limit.
        if (countFailure && entryFromDb.FailureCount == MaxNumberOfFailuresBeforeDisabling)
        {
            await DisableAsync(entryFromDb, message);
        }
    }

    private static async Task DisableAsync(ScheduledAction scheduledAction, string reason)
    {
        // Passing false returns the scheduler without starting it, and the scheduler must already
        // have been created by SchedulerProvider.GetOrCreateSchedulerAsync.
        var scheduler = await SchedulerProvider.GetSchedulerAsync(false);

        await new DisableScheduledAction(scheduler, reason).ExecuteAsync(scheduledAction.Id);
    }
}
