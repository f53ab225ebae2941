/*
 * Stores and reads ListValue rows in the ListValues table, scoped to a change log and a field
 * name. Writes use Entity Framework's AddOrUpdate, and the change-aware overload first drops
 * values whose stored copy is unchanged. Reads filter by change log, field, item IDs or change
 * token. Deletes run batched raw SQL through DeleteItemsRecursive.
 */
using zenririx.SPApps.Common.ServerUtilities.Utilities;
using zenririx.SPNotifications.DataAccess.Entities;
using System;
using System.Collections.Generic;
using System.Data.Entity.Migrations;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;

namespace zenririx.SPNotifications.DataAccess.Repositories.ListValues
{
    /// <summary>
    /// Repository for the basic list view items, containing the results of the ListViewFetcher 
    /// </summary>
    public class ListValuesRepository : ListValuesBaseRepository<ListValue>
    {
        public ListValuesRepository(NotificationsContext context) : base(context)
        {
        }

        public override void AddOrUpdate(IEnumerable<BaseListValue> values)
        {
            // OfType drops values of any other BaseListValue subtype, so a LookupListValue passed
            // here is not saved.
            dbSet.AddOrUpdate(values.OfType<ListValue>().ToArray());
        }

        public override BaseListValue GetLastSavedValueByFieldName(int changeLogId, string fieldName)
        {
            // Ordering by ItemId descending yields the row with the highest item ID for that
            // field, or null when there are none.
            return dbSet.Where(x => x.ChangeLogId == changeLogId && x.FieldName == fieldName).OrderByDescending(x => x.ItemId).FirstOrDefault();
        }

        public override void AddOrUpdate(IEnumerable<BaseListValue> values, ChangeLog changeLog, string columnName)
        {
			var tIds = values.OfType<ListValue>().ToArray();
			// Fetches the stored values for these item IDs in this change log and column, so that
			// unchanged values can be skipped.
			var originalValues = GetValues(tIds.Select(lv => lv.ItemId).ToArray(), changeLog.Id, columnName);
			tIds = tIds.Where(lv =>
			  {
				  var originalValue = originalValues.FirstOrDefault(ov => ov.ItemId == lv.ItemId);
				  // A value is kept only if RawValue or IsCheckedOut differs, so a stored "A" and
				  // an incoming "A" with the same checkout state are dropped. When no stored match
				  // exists, the ?. comparisons compare against null and count as changed.
				  if (originalValue?.RawValue != lv.RawValue || originalValue?.IsCheckedOut != lv.IsCheckedOut)
					  return true;
				  return false;
			  }).ToArray();
			dbSet.AddOrUpdate(tIds);
		}

        public override BaseListValue[] GetUpdatedValues(string fieldName, int changeLogId, long lastUpdateTime)
        {
            // The strict > means a value whose LastChangeLogToken equals lastUpdateTime is not
            // returned.
            var listValues = dbSet.Where(li => li.ChangeLogId == changeLogId && li.FieldName == fieldName &&
                                               li.LastChangeLogToken > lastUpdateTime).ToArray();
            return listValues;
        }


        public override BaseListValue[] GetValues(List<int> itemsIDs, int changeLogId)
        {
            var itemsValues = dbSet.Where(li => itemsIDs.Contains(li.ItemId) && li.ChangeLogId == changeLogId).ToArray();
            return itemsValues;
        }

        public override void DeleteMarkedValues(int changeLogId)
        {
            // TOP (@batchDeleteSize) caps each run of the statement at BatchDeleteItemsSize rows,
            // and the values go in as SqlParameters.
            DeleteItemsRecursive("delete top (@batchDeleteSize) from ListValues where ChangeLogId=@changeLogId and MarkedForDelete=1", new SqlParameter("@batchDeleteSize", BatchDeleteItemsSize), new SqlParameter("@changeLogId", changeLogId));

        }

        public override void DeleteValues(int changeLogId, string columnName)
        {
            DeleteItemsRecursive("delete top (@batchDeleteSize) from ListValues where ChangeLogId=@changeLogId and FieldName=@fieldName", new SqlParameter("@batchDeleteSize", BatchDeleteItemsSize), new SqlParameter("@changeLogId", changeLogId), new SqlParameter("@fieldName", columnName));

        }
    }
}
