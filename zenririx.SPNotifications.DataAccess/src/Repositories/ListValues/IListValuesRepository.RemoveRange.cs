using System.Collections.Generic;

namespace zenririx.SPNotifications.DataAccess.Repositories.ListValues
{
    public partial interface IListValuesRepository
    {
        /// <summary>
        /// Removes the values of the given items stored under this change log; the same item ids
        /// under other change logs (other lists) are left alone.
        /// </summary>
        void RemoveRangeByIds(List<int> itemIds, int changeLogId);

        /// <summary>
        /// Removes every value stored under the change log.
        /// </summary>
        void RemoveRangeByChangeLogId(int changeLogId);
    }
}
