/*
 * Partial data access contract for list values grouped by change-log id, often narrowed to one
 * field or column name. Callers can write values, read them by item ids or unique ids, and read
 * the last saved value or those updated since a long time value. They can also delete values
 * marked for deletion or all values of one column.
 */
using zenririx.SPNotifications.DataAccess.Entities;
using System.Collections.Generic;

namespace zenririx.SPNotifications.DataAccess.Repositories.ListValues
{
    public partial interface IListValuesRepository
    {

        void AddOrUpdate(IEnumerable<BaseListValue> values);
        BaseListValue GetLastSavedValueByFieldName(int changeLogId, string fieldName);
        void AddOrUpdate(IEnumerable<BaseListValue> values, ChangeLog changeLog, string columnName);
        BaseListValue[] GetValues(int[] uniqueIds, int changeLogId, string fieldName);
        BaseListValue[] GetValues(List<int> itemsIDs, int changeLogId);
        void DeleteMarkedValues(int changeLogId);
        void DeleteValues(int changeLogId, string columnName);
        BaseListValue[] GetUpdatedValues(string sourceColumnName, int changeLogId, long lastExecutedTime);
    }
}
