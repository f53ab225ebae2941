/*
 * Runs at most one claimable action per tenant. Actions are grouped by TenantId. Each group is
 * checked against the lock keys already held at runtime. Actions are tried in a fixed order, and
 * any whose lock keys overlap held keys are skipped. The first action that ActionClaimService lets
 * this list URL claim takes its returned status and is executed through ActionRunLogger.
 */
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using zenririx.SPNotifications.DataAccess;
using System.IO;

internal sealed class ActionLockScheduler : TextWriterBase
{
    private readonly string _sourceListUrl;

    public ActionLockScheduler(TextWriter logSender, string sourceListUrl) : base(logSender)
    {
        this._sourceListUrl = sourceListUrl;
    }

    public void ScheduleLockedActions(List<zenririx.SPNotifications.DataAccess.Entities.Action> actionsToExecute)
    {
        var distinctItems = actionsToExecute
            .GroupBy(e => e.TenantId)
            .ToList();

        foreach (var currentDistinctItemsActions in distinctItems)
        {
            // The set is seeded once per tenant by asking ActionClaimService about the distinct
            // lock keys of all that tenant's actions, so later checks are in-memory lookups.
            var runtimeLocks = new HashSet<Guid>(ActionClaimService.GetLockedTransactions(currentDistinctItemsActions.SelectMany(e => e.Locks).Select(l => l.Key).Distinct().ToList()));

            // Ordering by type, then status, then id makes the choice of which action runs
            // deterministic for the same input.
            foreach (var currentAction in currentDistinctItemsActions.OrderBy(e => e.ActionType).ThenBy(e => e.Status).ThenBy(e => e.Id))
            {
                var currentLocksIdCollection = currentAction.Locks.Select(r => r.Key).ToList();

                if (!currentLocksIdCollection.Any(r => runtimeLocks.Contains(r)))
                {
                    ActionStatus? statusToWriteBack = ActionClaimService.TryClaimAction(currentAction.Id, this._sourceListUrl);

                    if (statusToWriteBack != null)
                    {
                        currentAction.Status = statusToWriteBack.Value;

                        ActionRunLogger actionRunLogger = new ActionRunLogger(GetWriter(), this._sourceListUrl);
                        actionRunLogger.RunAction(currentAction);
                        // The loop stops at the first claimed action, so a tenant never has more
                        // than one action started in a single call.
                        break;
                    }
                    else
                    {
                        // A failed claim treats this action's keys as taken, so later actions in
                        // the same tenant that share any key are skipped.
                        runtimeLocks.UnionWith(currentLocksIdCollection);                            
                    }
                }
            }
        }
    }
}
