/*
 * Gives the lock entity the base repository's find, insert, delete and update operations.
 */
using zenririx.SPNotifications.DataAccess.Entities;

namespace zenririx.SPNotifications.DataAccess.Repositories
{
    public class LockRepository : GenericRepository<Lock>
    {
        public LockRepository(NotificationsContext context)
            : base(context)
        {

        }
    }
}
