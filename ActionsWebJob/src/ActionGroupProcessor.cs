/*
 * Groups pending actions by tenant, asks the lock service which of their lock keys are held, and
 * writes a status report for at most one locked action per tenant.
 */
using zenririx.SPNotifications.DataAccess.Entities;
using System.Collections.Generic;
using System.IO;
using System.Linq;

internal sealed class ActionGroupProcessor : TextWriterBase
{
    public ActionGroupProcessor(TextWriter writer) : base(writer)
    {
    }

    public void ProcessActionGroups(List<Action> actions)
    {
        // Each tenant is handled on its own, so one tenant's locks never influence which action is
        // reported for another.
        foreach (var group in actions.GroupBy(a => a.TenantId).ToList())
        {
            var transactionIds = group
                .SelectMany(a => a.Locks)
                .Select(l => l.Key)
                .Distinct()
                .ToList();
            // Passes only the distinct lock keys, so two actions sharing a key cause a single
            // lookup entry.
            var lockedIds = TransactionLockService.GetLockedTransactionIds(transactionIds);

            // Chooses among actions that hold at least one locked key, taking the lowest
            // ActionType and then the lowest Status; a tenant with no locked action gets no
            // report.
            var action = group
                .Where(a => a.Locks.Any(l => lockedIds.Contains(l.Key)))
                .OrderBy(a => a.ActionType)
                .ThenBy(a => a.Status)
                .FirstOrDefault();
            if (action != null)
            {
                var statusWriter = new ActionStatusWriter(GetWriter());
                statusWriter.WriteActionReport(action);
            }
        }
    }
}
