/*
 * Reads and updates scheduled action configurations through the shared NotificationsContext and
 * the base repository's dbSet. The lookups by solution, list or publish data skip rows flagged
 * NeedToDelete, and the tenant lookup also skips IsDeleted rows. Each status change writes at once
 * with context.SaveChanges, which also saves any other pending changes tracked by the same
 * context. Rows flagged both IsDeleted and NeedToDelete are removed later in batches by raw SQL.
 */
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.ScheduledActions;
using zenririx.SPNotifications.DataAccess.Models;
using zenririx.SPNotifications.DataAccess.Repositories.Configurations;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace zenririx.SPNotifications.DataAccess.Repositories
{
    public partial class ScheduledActionsRepository : RetrieveActionConfigurationBaseRepository<ScheduledAction>
    {

        public ScheduledAction GetById(Guid id)
        {
            // Proxy creation is turned off only for this query, so a plain ScheduledAction is
            // returned rather than a dynamic proxy, and it is turned back on before returning.
            context.Configuration.ProxyCreationEnabled = false;
            var action = context.ScheduledActions.Include(x => x.ExecutingConfigurations).FirstOrDefault(sa => sa.Id == id);
            context.Configuration.ProxyCreationEnabled = true;
            return action;
        }
        public ScheduledActionsRepository(NotificationsContext context) : base(context)
        {
        }

        public override List<ScheduledAction> GetBySolutionIdAndWebUrl(Guid solutionId, string webUrl)
        {
            // Eagerly loads ExecutingConfigurations so callers can read them without further
            // queries.
            return dbSet.Where(x => x.SolutionId == solutionId && x.WebUrl == webUrl && !x.NeedToDelete).Include(sa => sa.ExecutingConfigurations).ToList();
        }

        public override List<ScheduledAction> GetBySolutionIdAndListUrl(Guid solutionId, string webUrl, string listUrl)
        {
            return dbSet.Where(x => x.SolutionId == solutionId && x.WebUrl == webUrl && x.TargetListUrl == listUrl && !x.NeedToDelete).Include(sa => sa.ExecutingConfigurations).ToList();
        }

        public override List<ScheduledAction> GetByPublishDataId(int id)
        { 
            // Unlike the URL lookups, this one does not include ExecutingConfigurations.
            return dbSet.Where(x => x.PublishDataId == id && !x.NeedToDelete).ToList();
        }

        public List<ScheduledAction> GetByStatus(ActionStatus status)
        {
            // Has no NeedToDelete or IsDeleted filter, so flagged rows with this status are
            // returned too.
            return dbSet.Where(x => x.Status == status).ToList();
        }


        public void MarkInProgress(ScheduledAction action)
        {
            action.Status = ActionStatus.InProgress;
            context.SaveChanges();
        }

        public void MarkFailed(ScheduledAction action)
        {
            action.Status = ActionStatus.Failed;
            context.SaveChanges();
        }

        /// <summary>
        /// A completed run clears the failure counter back to zero.
        /// </summary>
        public void MarkAsCompleted(ScheduledAction action)
        {
            action.Status = ActionStatus.Completed;
            action.FailureCount = 0;
            context.SaveChanges();
        }

        /// <summary>
        /// An unknown id does nothing.
        /// </summary>
        public void MarkAsCompleted(Guid actionId)
        {
            var action = GetById(actionId);
            if (action != null)
            {
                MarkAsCompleted(action);
            }
        }

        public override IEnumerable<IRetrievableConfiguration> GetByWebUrlAndTenantIdExept(object id, Guid tenantId, string webUrl)
        {
            if (id != null)
            {
                // A non-null id must be a boxed Guid, or the cast throws InvalidCastException; a
                // null id means no configuration is excluded.
                var currentConfigId = (Guid)id;
                return dbSet.Where(x => x.Id != currentConfigId && x.TenantId == tenantId && x.WebUrl == webUrl && !x.NeedToDelete && !x.IsDeleted).ToList();
            }
            else
            {
                return dbSet.Where(x => x.TenantId == tenantId && x.WebUrl == webUrl && !x.NeedToDelete && !x.IsDeleted).ToList();
            }
        }

        public Dictionary<Guid, ConfigurationRunState> GetRunStates(IEnumerable<Guid> ids)
        {
            // The ids are copied into a list so EF can turn Contains into an IN clause.
            var idList = ids.ToList();
            // Only five columns are fetched; ids with no matching row are simply missing from the
            // dictionary.
            return dbSet.Where(x => idList.Contains(x.Id)).Select(x => new
            {
                x.Id,
                x.Info,
                x.Disabled,
                x.NeedToDelete,
                x.IsDeleted
            }).ToList().ToDictionary(x => x.Id, x => new ConfigurationRunState
            {
                Info = x.Info,
                Disabled = x.Disabled,
                NeedToDelete = x.NeedToDelete,
                IsDeleted = x.IsDeleted
            });
        }

        public void SetProcessedItemPosition(Guid Id, int? position)
        {
            // An unknown Id makes GetById return null, so the next line throws
            // NullReferenceException; a null position is stored as is.
            var entity = GetById(Id);
            entity.ProcessedItemPosition = position;
            context.SaveChanges();
        }

        public int RemoveDeletedConfiguration()
        {
            // Deletes at most BatchDeleteItemsSize rows per statement and returns the count
            // reported by DeleteItemsRecursive.
            return DeleteItemsRecursive(@"
delete top (@batchDeleteSize) from ScheduledActions
where IsDeleted = 1 and NeedToDelete = 1",
                new System.Data.SqlClient.SqlParameter("@batchDeleteSize", this.BatchDeleteItemsSize));
        }
    }
}
