/*
 * Stores and looks up change logs for a tenant's list, together with their tracked columns and the
 * references that use those columns. A change log is found by tenant, list id and url, and is
 * created with a starting change token when none exists. AddColumnReference ties these steps
 * together: it finds or creates the log, adds or reuses a matching column, and stages a reference
 * to that column. Add, AddColumn, DeleteColumn and DeleteColumnReference call SaveChanges at once,
 * which also writes any other pending changes on the shared context. AddColumnReference leaves its
 * new reference for the caller to save.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using zenririx.SPNotifications.DataAccess.Entities;

namespace zenririx.SPNotifications.DataAccess.Repositories
{
    public class ChangeLogRepository : GenericRepository<ChangeLog>
    {

        public ChangeLogRepository(NotificationsContext context)
            : base(context)
        {

        }

        public ChangeLog GetBySourceListIdAndTenant(Guid sourceListId, Guid tenantId, string sourceListUrl)
        {
            // Only logs that already have at least one column qualify. Columns are eager-loaded
            // and the list is materialized, so the url choice below runs in memory.
            var changeLogs = dbSet
                .Where(chLog => chLog.TenantId == tenantId && chLog.ListId == sourceListId)
                .Include(chLog => chLog.Columns)
                .Where(chLog => chLog.Columns.Count > 0)
                .ToList();

            // targeted to the list with url
            var changeLog = changeLogs.FirstOrDefault(chLog => chLog.ListUrl == sourceListUrl);

            // Falls back to a log with no url, so one untargeted log serves every url of the list.
            // With logs for url A and an empty url, a call with url B returns the empty-url log;
            // with neither present the result is null.
            if (changeLog == null)
            {
                // not targeted to the list with url
                changeLog = changeLogs.Where(chLog => String.IsNullOrEmpty(chLog.ListUrl)).FirstOrDefault();
            }

            return changeLog;
        }

        public override ChangeLog GetByID(object id)
        {
            // The Columns collection is loaded explicitly so the returned log carries its columns.
            ChangeLog chLog = base.GetByID(id);

            //load columns
            this.context.Entry(chLog)
                .Collection(c => c.Columns)
                .Load();

            return chLog;
        }

        public void Add(ChangeLog changeLog)
        {
            dbSet.Add(changeLog);
            context.SaveChanges();
        }

        public ChangeLog Add(Guid tenantId, Guid targetListId, string listServerRelativeUrl, DateTime lastItemsChangeDate, bool storeOnlyToken = false)
        {
            // The token embeds the list id and the given date converted to UTC ticks.
            var newChangeLog = new ChangeLog()
            {
                LastChangeToken = String.Format("1;3;{0};{1};-1", targetListId, lastItemsChangeDate.ToUniversalTime().Ticks)
            };

            // With storeOnlyToken the tenant, list id and url are left unset, and only the token
            // is stored.
            if (!storeOnlyToken)
            {
                newChangeLog.TenantId = tenantId;
                newChangeLog.ListId = targetListId;
                newChangeLog.ListUrl = listServerRelativeUrl;
            }

            dbSet.Add(newChangeLog);
            context.SaveChanges();
            return newChangeLog;
        }

        public ChangeLogColumn AddColumn(ChangeLog changeLog, string fieldName, string fieldType, Guid? relatedListId, string fieldListRefUrl)
        {
            // A column counts as existing when both the field name and the related list id match,
            // and a null related list id matches only null. A match is returned unchanged and
            // nothing is saved.
            ChangeLogColumn column = changeLog.Columns?.FirstOrDefault(c => c.FieldName == fieldName && c.RelatedListId == relatedListId);

            if (column == null)
            {
                // Creates the collection when it was never set, so the Add below cannot hit null.
                changeLog.Columns = changeLog.Columns ?? new List<ChangeLogColumn>();

                var newChangeLogColumn = new ChangeLogColumn()
                {
                    ChangeLog = changeLog,
                    FieldName = fieldName,
                    FieldType = fieldType,
                    RelatedListId = relatedListId,
                    RelatedListUrl = fieldListRefUrl
                };

                changeLog.Columns.Add(newChangeLogColumn);

                // Saving writes the new column through its relationship to the log.
                context.SaveChanges();
                return newChangeLogColumn;
            }

            return column;
        }

        public void DeleteColumn(int columnId)
        {
            ChangeLogColumn chLogColumn = context.ChangeLogColumns.Find(columnId);
            // Attaches the entity first when it is detached, since Remove needs a tracked entity.
            if (context.Entry(chLogColumn).State == EntityState.Detached)
                context.ChangeLogColumns.Attach(chLogColumn);
            context.ChangeLogColumns.Remove(chLogColumn);
            context.SaveChanges();
        }

        public bool CheckChangeLogColumnReferences(int columnId)
        {
            bool result = false;

            var column = context.ChangeLogColumns.Find(columnId);
            var references = column == null
                ? null
                : context.ChangeLogColumnReferences.FirstOrDefault(clRef => clRef.ChangeLogColumnId == column.Id);

            // True only when the column exists and no reference points at it; an unknown column id
            // gives false.
            if (column != null && references == null)
            {
                result = true;
            }
            
            return result;
        }

        public bool CheckChangeLogColumns(int changeLogId) 
        {
            bool result = false;

            var changeLogColumn = context.ChangeLogColumns.FirstOrDefault(cl => cl.ChangeLogId == changeLogId);

            // True when no column belongs to the log, which includes an id that matches no log at
            // all.
            if (changeLogColumn == null)
            {
                result = true;
            }
            
            return result;
        }

        public List<ChangeLog> CheckChangeLogsByWebHookId(string webHookId)
        {
            // Returns every log tied to the webhook id; an empty list means none.
            return context.ChangeLog.Where(ch => ch.WebHookId == webHookId).ToList();
        }

        public ChangeLogColumnReference AddColumnReference(Guid tenantId, Guid sourceListId, string sourceListUrl, ChangeLogColumn column, DateTime lastItemModifiedDate, ChangeLog changeLog = null)
        {
            // Uses the passed log when one is given, otherwise looks one up by tenant, list and
            // url. That lookup skips logs without columns, so a log with no columns leads to a new
            // log being created.
            changeLog = changeLog ?? GetBySourceListIdAndTenant(sourceListId, tenantId, sourceListUrl);

            if (changeLog == null)
            {
                // The new log takes its change token from lastItemModifiedDate.
                changeLog = this.Add(tenantId, sourceListId, sourceListUrl, lastItemModifiedDate);
                context.SaveChanges();
            }
            
            // The passed column serves only as a template: its field values are copied into a
            // column of this log, reusing one with the same field name and related list id.
            var cLogColumn = this.AddColumn(changeLog, column.FieldName, column.FieldType, column.RelatedListId, column.RelatedListUrl);

            var changeLogColumnRef = new ChangeLogColumnReference()
            {
                ChangeLogColumn = cLogColumn
            };

            // The reference is only staged here; it reaches the database on the caller's next
            // SaveChanges.
            context.ChangeLogColumnReferences.Add(changeLogColumnRef);

            return changeLogColumnRef;
        }

        public void DeleteColumnReference(ChangeLogColumnReference changeLogColumnReference)
        {
            // Accepts references loaded elsewhere, and the delete is saved at once.
            if (context.Entry(changeLogColumnReference).State == EntityState.Detached)
                context.ChangeLogColumnReferences.Attach(changeLogColumnReference);
            context.ChangeLogColumnReferences.Remove(changeLogColumnReference);
            context.SaveChanges();
        }

        public IEnumerable<ChangeLogColumnReference> GetChangeLogColumnRefs(ChangeLog changeLog)
        {
            // Filters through the column's ChangeLogId and materializes with ToArray, so the query
            // runs once here rather than on each enumeration.
            return context.ChangeLogColumnReferences
                .Where(cRef => cRef.ChangeLogColumn.ChangeLogId == changeLog.Id)
                .ToArray();
        }
    }
}
