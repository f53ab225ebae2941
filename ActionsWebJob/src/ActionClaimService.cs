/*
 * Wraps the data layer for claiming actions. It reads which transactions hold locks, claims an
 * action for a worker and releases that claim. Each call opens its own UnitOfWork and disposes it
 * before returning, so calls share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.Common;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.Common.Actions;
using System.Transactions;

internal sealed class ActionClaimService
{
    public ActionClaimService()
    {
    }

    public static List<Guid> GetLockedTransactions(List<Guid> transactionIds)
    {
        List<Guid> result = null;

        // Commit the transaction ASAP since this table may be continuously updated
        // by long-running operations and we don't want to block.
        TransactionOptions transactionOptions = new TransactionOptions { IsolationLevel = IsolationLevel.ReadUncommitted };
        using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, transactionOptions))
        {
            using (UnitOfWork uow = new UnitOfWork())
            {
                // ToList runs the query while the scope is still open, so the read happens under
                // the read-uncommitted setting before Complete is called.
                result = uow.TransactionalLockRepository.GetLockedByTransactions(transactionIds).ToList();
                scope.Complete();
            }
        }

        return result;
    }

    public static ActionStatus? TryClaimAction(int actionId, string workerId)
    {
        using (UnitOfWork uow = new UnitOfWork())
        {
            // The repository decides the outcome; the configured offline threshold in minutes is
            // passed along with the worker id.
            return uow.ActionsRepository.TryClaim(actionId, workerId, AppConfig.TimerJob.OfflineThresholdMinutes);
        }
    }

    public static void ReleaseActionClaim(int actionId, string workerId)
    {
        try
        {
            using (UnitOfWork uow = new UnitOfWork())
            {
                uow.ActionsRepository.ReleaseClaim(actionId, workerId);
            }
        }
        catch (Exception ex)
        {
            // Any failure to release is logged to telemetry and swallowed, so callers never see an
            // exception from here. The worker id is recorded under ClaimId, while WorkerId holds
            // the fixed text ActionsWebJob.
            TelemetryLogger.TrackException(ex, new Dictionary<string, string>
            {
                { "WorkerId", "ActionsWebJob" },
                { "ActionId", actionId.ToString() },
                { "ClaimId", workerId }
            });
        }
    }
}
