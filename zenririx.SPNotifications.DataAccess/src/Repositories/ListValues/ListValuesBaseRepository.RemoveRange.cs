using System.Collections.Generic;
using System.Linq;

namespace zenririx.SPNotifications.DataAccess.Repositories.ListValues
{
    public abstract partial class ListValuesBaseRepository<T>
    {
        /// <summary>
        /// Removes the values of the items (deleted or moved out of the list) within this change
        /// log only. The removal is written by the unit of work's next Save.
        /// </summary>
        public void RemoveRangeByIds(List<int> itemIds, int changeLogId)
        {
            dbSet.RemoveRange(dbSet.Where(li => itemIds.Contains(li.ItemId) && li.ChangeLogId == changeLogId));
        }

        /// <summary>
        /// Removes every value of the change log. The removal is written by the unit of work's
        /// next Save.
        /// </summary>
        public void RemoveRangeByChangeLogId(int changeLogId)
        {
            dbSet.RemoveRange(dbSet.Where(li => li.ChangeLogId == changeLogId));
        }
    }
}
