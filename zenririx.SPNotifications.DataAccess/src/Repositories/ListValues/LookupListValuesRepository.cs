/*
 * Applies the same repository pattern to LookupListValue rows in LookupListValues, which carry a
 * nullable ParentId. In the change-aware AddOrUpdate, the column decides what counts as a change.
 * Built-in lookup columns that store only a value compare ParentId and RawValue, while
 * lookup-on-lookup columns compare ParentId alone, and both also check IsCheckedOut.
 * GetItemsValuesByParentIds reads rows by parent ID instead of by item ID.
 */
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPApps.Common.ServerUtilities.Utilities;
using System;
using System.Collections.Generic;
using System.Data.Entity.Migrations;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;

namespace zenririx.SPNotifications.DataAccess.Repositories.ListValues
{
    /// <summary>
    /// Repository for the looked up list items, containing the results of the lookup ListItemFetcher 
    /// </summary>
    public class LookupListValuesRepository : ListValuesBaseRepository<LookupListValue>
    {
        public LookupListValuesRepository(NotificationsContext context) : base(context)
        {
        }

        public override void AddOrUpdate(IEnumerable<BaseListValue> values)
        {
            // Values of other BaseListValue subtypes are filtered out and not written.
            dbSet.AddOrUpdate(values.OfType<LookupListValue>().ToArray());
        }

        public override BaseListValue GetLastSavedValueByFieldName(int changeLogId, string fieldName)
        {
            // Returns the row with the highest ItemId for the field in this change log, or null
            // when none exists.
            return dbSet.Where(x => x.ChangeLogId == changeLogId && x.FieldName == fieldName).OrderByDescending(x => x.ItemId).FirstOrDefault();
        }

        public override void AddOrUpdate(IEnumerable<BaseListValue> values, ChangeLog changeLog, string columnName)
        {
            var tIds = values.OfType<LookupListValue>().ToArray();
            // The second OfType casts the stored rows back to LookupListValue so that ParentId can
            // be compared.
            var originalValues = GetValues(tIds.Select(lv => lv.ItemId).ToArray(), changeLog.Id, columnName).OfType<LookupListValue>();
            tIds = tIds.Where(lv =>
            {
                var originalValue = originalValues.FirstOrDefault(ov => ov.ItemId == lv.ItemId);
                // Value-only built-in lookup columns also compare RawValue. Other columns fall
                // through and compare only ParentId and IsCheckedOut, so a row whose RawValue
                // changed while ParentId stayed at, say, 7 is not rewritten.
                if (LookupFieldHelper.DoesBuiltinLookupFieldStoreValueOnly(columnName))
                {
                    if (originalValue?.ParentId != lv.ParentId || originalValue?.RawValue != lv.RawValue || originalValue?.IsCheckedOut != lv.IsCheckedOut)
                        return true;
                    return false;
                }
                //lookup on lookup
                if (originalValue?.ParentId != lv.ParentId || originalValue?.IsCheckedOut != lv.IsCheckedOut)
                    return true;
                return false;
            }).ToArray();
            // Only the rows that passed the filter reach AddOrUpdate, so an all-unchanged batch
            // writes nothing.
            dbSet.AddOrUpdate(tIds);
        }

        public IEnumerable<LookupListValue> GetItemsValuesByParentIds(int[] parentIds, int changeLogId, string fieldName)
        {
            // The HasValue test excludes rows without a ParentId before .Value is used, and an
            // empty parentIds array matches no rows.
            return dbSet.Where(li => li.ParentId.HasValue &&
                                  parentIds.Contains(li.ParentId.Value)
                                  && li.ChangeLogId == changeLogId
                                  && li.FieldName == fieldName).ToArray();
        }

        public override BaseListValue[] GetUpdatedValues(string fieldName, int changeLogId, long lastUpdateTime)
        {
            // Only values with a token strictly greater than lastUpdateTime are returned, so an
            // equal token is treated as already seen.
            var listValues = dbSet.Where(li => li.ChangeLogId == changeLogId && li.FieldName == fieldName &&
                                               li.LastChangeLogToken > lastUpdateTime).ToArray();
            return listValues;
        }


        public override BaseListValue[] GetValues(List<int> itemsIDs, int changeLogId)
        {
            // Matches any stored row for the listed items in the change log, across every field
            // name.
            var itemsValues = dbSet.Where(li => itemsIDs.Contains(li.ItemId) && li.ChangeLogId == changeLogId).ToArray();
            return itemsValues;
        }

        public override void DeleteMarkedValues(int changeLogId)
        {
            // Each run deletes at most BatchDeleteItemsSize marked rows of this change log from
            // LookupListValues.
            DeleteItemsRecursive("delete top (@batchDeleteSize) from LookupListValues where ChangeLogId=@changeLogId and MarkedForDelete=1", new SqlParameter("@batchDeleteSize", BatchDeleteItemsSize), new SqlParameter("@changeLogId", changeLogId));

        }

        public override void DeleteValues(int changeLogId, string columnName)
        {
            // Removes all rows of one column in this change log in batches of
            // BatchDeleteItemsSize, with the column name passed as a parameter.
            DeleteItemsRecursive("delete top (@batchDeleteSize) from LookupListValues where ChangeLogId=@changeLogId and FieldName=@fieldName", new SqlParameter("@batchDeleteSize", BatchDeleteItemsSize), new SqlParameter("@changeLogId", changeLogId), new SqlParameter("@fieldName", columnName));

        }
    }
}
