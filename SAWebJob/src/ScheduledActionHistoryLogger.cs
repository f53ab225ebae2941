/*
 * Stores history log entries for scheduled actions through the base logger's unit of work, tagging
 * each new entry with the action id and whether the run was started manually. These overrides
 * supply the scheduled-action repository calls that the base class invokes for adding, updating
 * and numbering attempts.
 */
using Microsoft.SharePoint.Client;

using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.Common.TriggeringActions.Logger;
using zenririx.SPNotifications.DataAccess.Entities.History;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.ScheduledActions;

internal sealed class ScheduledActionHistoryLogger : BaseActionHistoryLogger<ScheduledAction, SAHistoryLog>
{
    private readonly bool _isManuallyTriggered;

    internal ScheduledActionHistoryLogger(ScheduledAction triggerAction, bool isManuallyTriggered)
        : base(triggerAction, new ScheduledActionLogger(triggerAction))
    {
        _isManuallyTriggered = isManuallyTriggered;
    }

    protected override void AddLog(IHistoryLogDBEntry historyLogDBEntry)
    {
        // The cast assumes the base passes SAHistoryLog entries; any other entry type throws
        // InvalidCastException here.
        SAHistoryLog saHistoryLog = (SAHistoryLog)historyLogDBEntry;
        saHistoryLog.ScheduledActionId = Action.Id;
        saHistoryLog.TriggeredManually = _isManuallyTriggered;

        UnitOfWork.SAHistoryLogsRepository.Add(saHistoryLog);
        // Each add is saved at once, so the entry exists in the database before any later
        // UpdateLog call on it.
        UnitOfWork.Save();
    }

    protected override void UpdateLog(IHistoryLogDBEntry historyLogDBEntry)
    {
        SAHistoryLog saHistoryLog = (SAHistoryLog)historyLogDBEntry;

        UnitOfWork.SAHistoryLogsRepository.Update(saHistoryLog);
        UnitOfWork.Save();
    }

    protected override int GenerateNextAttemptNumber()
    {
        // Attempt numbers count per action: if the last stored attempt for this action is 3, the
        // next one is 4.
        return UnitOfWork.SAHistoryLogsRepository.GetLastAttemptNumber(Action.Id) + 1;
    }
}
