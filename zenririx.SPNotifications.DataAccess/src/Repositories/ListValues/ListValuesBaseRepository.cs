using zenririx.SPNotifications.DataAccess.Entities;
using System.Collections.Generic;
using System.Linq;

namespace zenririx.SPNotifications.DataAccess.Repositories.ListValues
{
    /// <summary>
    /// Represents repository for working with list item values
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract partial class ListValuesBaseRepository<T> : GenericRepository<T>, IListValuesRepository where T : BaseListValue
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="context"></param>
        public ListValuesBaseRepository(NotificationsContext context) : base(context)
        {
        }

        /// <summary>
        /// Retrieves ListItemValues by itemid and change log id`s
        /// </summary>
        /// <param name="uniqueIds">item ids</param>
        /// <param name="changeLogId">change log Id</param>
        /// <param name="fieldName">response field name</param>
        /// <returns>list item values</returns>
        public BaseListValue[] GetValues(int[] uniqueIds, int changeLogId, string fieldName)
        {
            // An empty uniqueIds array yields an empty result; values are filtered by item, change
            // log and field name together.
            BaseListValue[] values = dbSet.Where(li => uniqueIds.Contains(li.ItemId) && li.ChangeLogId == changeLogId && li.FieldName == fieldName).ToArray();
            return values;
        }

        /// <summary>
        /// Add or update list item values
        /// </summary>
        /// <param name="values"></param>
        public abstract void AddOrUpdate(IEnumerable<BaseListValue> values);

        /// <summary>
        /// Add or update list item values
        /// </summary>
        /// <param name="values"></param>
        /// <param name="changeLog"></param>
        /// <param name="columnName"></param>
        public abstract void AddOrUpdate(IEnumerable<BaseListValue> values, ChangeLog changeLog, string columnName);

        /// <summary>
        /// Delete marked for delete list item values
        /// </summary>
        /// <param name="changeLogId"></param>
        public abstract void DeleteMarkedValues(int changeLogId);

        /// <summary>
        /// Delete values
        /// </summary>
        /// <param name="changeLogId"></param>
        /// <param name="columnName"></param>
        public abstract void DeleteValues(int changeLogId, string columnName);

        /// <summary>
        /// Returns last saved list item value by new version value
        /// </summary>
        /// <param name="changeLogId"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public abstract BaseListValue GetLastSavedValueByFieldName(int changeLogId, string fieldName);

        /// <summary>
        /// Retrieves values to update
        /// </summary>
        /// <param name="sourceColumnName"></param>
        /// <param name="changeLogId"></param>
        /// <param name="lastExecutedTime"></param>
        /// <returns></returns>
        public abstract BaseListValue[] GetUpdatedValues(string sourceColumnName, int changeLogId, long lastExecutedTime);

        /// <summary>
        /// retrieves values
        /// </summary>
        /// <param name="itemsIDs"></param>
        /// <param name="changeLogId"></param>
        /// <returns></returns>
        public abstract BaseListValue[] GetValues(List<int> itemsIDs, int changeLogId);
    }
}
