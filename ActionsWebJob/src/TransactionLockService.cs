using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using zenririx.SPNotifications.DataAccess;

/// <summary>
/// Reads which of the given actions are locked by transactions.
/// </summary>
internal sealed class TransactionLockService
{
    
    public TransactionLockService()
    {
    }

    /// <summary>
    /// Use the method to get the locked actions. 
    /// </summary>
    /// <param name="actionsToLock">Ids of the actions to check.</param>
    /// <returns>Ids of the actions locked by transactions.</returns>
    public static List<Guid> GetLockedTransactionIds(List<Guid> actionsToLock)
    {
        // Returns the ids of the given actions that are currently held by transactions.
        List<Guid> lockedActions = null;
        TransactionOptions options = new TransactionOptions()
        {IsolationLevel = IsolationLevel.ReadUncommitted};
        using (var scope = new TransactionScope(
            TransactionScopeOption.Required, options))
        {
            using (var context = new UnitOfWork())
            {
                lockedActions = context.TransactionalLockRepository.GetLockedByTransactions(actionsToLock).ToList();
                // Complete only ends this read-only scope. It does not commit or release anyone
                // else's lock.
                scope.Complete();
            }
        }

        return lockedActions;
    }
}
