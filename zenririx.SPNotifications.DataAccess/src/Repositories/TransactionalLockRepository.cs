/*
 * Reports which lock keys already have a transactional lock row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zenririx.SPNotifications.DataAccess.Entities;


namespace zenririx.SPNotifications.DataAccess.Repositories
{
    public class TransactionalLockRepository : GenericRepository<TransactionalLock>
    {
        public TransactionalLockRepository(NotificationsContext context)
            : base(context)
        {

        }

        public List<Guid> GetLockedByTransactions(List<Guid> locksToCheck)
        {
            // Contains becomes a SQL IN filter. The result lists only the keys found, so an empty
            // input gives an empty list.
            return dbSet.Where(x => locksToCheck.Contains(x.LockKey)).Select(x => x.LockKey).ToList();
        }
    }
}
