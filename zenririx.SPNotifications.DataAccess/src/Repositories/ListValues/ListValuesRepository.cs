/*
 * Stores and reads ListValue rows keyed by change log, field name and item id, on top of the
 * list-values base repository. Writes go through Entity Framework's AddOrUpdate. The column-aware
 * overload first drops values that equal what is already stored. Reads filter by change log and
 * field, either by item ids or by change token. Deletes run raw SQL in bounded batches.
 */
using zenririx.SPNotifications.DataAccess.Entities;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Linq;

namespace zenririx.SPNotifications.DataAccess.Repositories.ListValues
{
    public class ListValuesRepository : ListValuesBaseRepository<ListValue>
    {
        public ListValuesRepository(NotificationsContext context) : base(context)
        {

        }

        public override void AddOrUpdate(IEnumerable<BaseListValue> values)
        {
            // OfType drops any value that is not a ListValue. AddOrUpdate then inserts or updates
            // each remaining value by key.
            dbSet.AddOrUpdate(values.OfType<ListValue>().ToArray());
        }

        public override BaseListValue GetLastSavedValueByFieldName(int changeLogId, string fieldName)
        {
            // "Last saved" here means the highest ItemId for that field, not the latest write
            // time.
            return dbSet.Where(x => x.ChangeLogId == changeLogId && x.FieldName == fieldName)
                .OrderByDescending(x => x.ItemId)
                .FirstOrDefault();
        }

        public override void AddOrUpdate(IEnumerable<BaseListValue> values, ChangeLog changeLog, string columnName)
        {
            ListValue[] valuesToSave = values.OfType<ListValue>().ToArray();

            BaseListValue[] originalValues = GetValues(valuesToSave.Select(lv => lv.ItemId).ToArray(), changeLog.Id, columnName);

            valuesToSave = valuesToSave.Where(lv =>
            {
                var orig = originalValues.FirstOrDefault(ov => ov.ItemId == lv.ItemId);
                // A value is dropped when the stored row with the same ItemId has equal RawValue
                // and IsCheckedOut. For example, stored item 5 with RawValue "a" and an incoming
                // "a" with the same checkout state is not written again.
                return orig?.RawValue != lv.RawValue || orig?.IsCheckedOut != lv.IsCheckedOut;
            })
            .ToArray();

            dbSet.AddOrUpdate(valuesToSave);
        }
        public override BaseListValue[] GetUpdatedValues(string fieldName, int changeLogId, long lastUpdateTime)
        {
            // Returns rows whose LastChangeLogToken is greater than lastUpdateTime, so a row whose
            // token equals lastUpdateTime is excluded.
            BaseListValue[] values = dbSet.Where(li => li.ChangeLogId == changeLogId && li.FieldName == fieldName && li.LastChangeLogToken > lastUpdateTime).ToArray();

            return values;
        }

        public override BaseListValue[] GetValues(List<int> itemsIDs, int changeLogId)
        {
            // The Contains call on the list becomes an IN filter on ItemId in the query.
            BaseListValue[] values = dbSet.Where(li => itemsIDs.Contains(li.ItemId) && li.ChangeLogId == changeLogId).ToArray();

            return values;
        }

        public override void DeleteMarkedValues(int changeLogId)
        {
            // Each statement removes at most BatchDeleteItemsSize rows, so a single delete never
            // touches the whole change log at once. The parameterized text is handed to
            // DeleteItemsRecursive.
            DeleteItemsRecursive("delete top (@batchDeleteSize) from ListValues where ChangeLogId=@changeLogId and MarkedForDelete=1",
                new System.Data.SqlClient.SqlParameter("@batchDeleteSize", BatchDeleteItemsSize),
                new System.Data.SqlClient.SqlParameter("@changeLogId", changeLogId));
        }

        public override void DeleteValues(int changeLogId, string columnName)
        {
            // Same batched delete as above, but it removes every value of one field in the change
            // log, whether or not the value is marked.
            DeleteItemsRecursive("delete top (@batchDeleteSize) from ListValues where ChangeLogId=@changeLogId and FieldName=@fieldName",
                new System.Data.SqlClient.SqlParameter("@batchDeleteSize", BatchDeleteItemsSize),
                new System.Data.SqlClient.SqlParameter("@changeLogId", changeLogId),
                new System.Data.SqlClient.SqlParameter("@fieldName", columnName));
        }
    }
}
