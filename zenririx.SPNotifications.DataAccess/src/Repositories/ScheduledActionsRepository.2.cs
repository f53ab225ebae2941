/*
 * Reads and updates ScheduledAction rows through the shared NotificationsContext, inheriting
 * dbSet, context and batch deletion from RetrieveActionConfigurationBaseRepository. Lookups by
 * solution, web, list or publish data exclude rows flagged NeedToDelete, while GetById and
 * GetByStatus do not filter on it. The Mark methods and SetProcessedItemPosition change the entity
 * in memory and then call SaveChanges on the whole context, so any other pending changes in that
 * context are written at the same time. Rows are removed from the table separately, in batches,
 * and only when already flagged both IsDeleted and NeedToDelete.
 */
using zenririx.Common.ServiceData.Paging;
using zenririx.SPApps.Common.PagingResult;
using zenririx.SPApps.Common.UserClaims;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.ScheduledActions;
using zenririx.SPNotifications.DataAccess.Repositories.Configurations;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace zenririx.SPNotifications.DataAccess.Repositories
{
    public class ScheduledActionsRepository : RetrieveActionConfigurationBaseRepository<ScheduledAction>
    {
        #region Overrides
     
        public ScheduledAction GetById(System.Guid id)
        {
            // Proxy creation is turned off so the returned entity is a plain object rather than a
            // lazy-loading proxy, and ExecutingConfigurations is loaded eagerly by Include
            // instead. The flag is set back to true afterwards because every other query on this
            // shared context depends on it.
            context.Configuration.ProxyCreationEnabled = false;
            var action = context.ScheduledActions.Include(x => x.ExecutingConfigurations).FirstOrDefault(sa => sa.Id == id);
            context.Configuration.ProxyCreationEnabled = true;
            return action;
        }

        #endregion

        #region Constructor

        public ScheduledActionsRepository(NotificationsContext context) : base(context)
        { }

        #endregion

        #region BaseInheriting

        public override List<ScheduledAction> GetBySolutionIdAndWebUrl(System.Guid solutionId, string webUrl)
        {
            return dbSet.Where(x => x.SolutionId == solutionId && x.WebUrl == webUrl && !x.NeedToDelete).Include(sa => sa.ExecutingConfigurations).ToList();
        }

        public override List<ScheduledAction> GetBySolutionIdAndListUrl(System.Guid solutionId, string webUrl, string listUrl)
        {
            return dbSet.Where(x => x.SolutionId == solutionId && x.WebUrl == webUrl && x.TargetListUrl == listUrl && !x.NeedToDelete).Include(sa => sa.ExecutingConfigurations).ToList();
        }

        /// <summary>
        /// Unlike the two lookups above, this one does not Include ExecutingConfigurations.
        /// </summary>
        public override List<ScheduledAction> GetByPublishDataId(int id)
        {
            return dbSet.Where(x => x.PublishDataId == id && !x.NeedToDelete).ToList();
        }

        #endregion

        #region public methods

        public List<ScheduledAction> GetByStatus(ActionStatus status)
        {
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

        public void MarkAsCompleted(ScheduledAction action)
        {
            action.Status = ActionStatus.Completed;
            // A completed action has its FailureCount reset to zero, while MarkFailed leaves the
            // count unchanged.
            action.FailureCount = 0;
            context.SaveChanges();
        }

        public void MarkAsCompleted(System.Guid actionId)
        {
            // GetById returns null for an unknown id, and in that case nothing is changed or
            // saved.
            var action = GetById(actionId);
            if (action != null)
            {
                MarkAsCompleted(action);
            }
        }

        public override IEnumerable<IRetrievableConfiguration> GetByWebUrlAndTenantIdExept(object id, System.Guid tenantId, string webUrl)
        {
            if (id != null)
            {
                // A non-null id must be a boxed Guid, and any other type throws
                // InvalidCastException here. ToList materializes the rows before the in-memory
                // Cast.
                var currentConfigId = (System.Guid)id;
                return dbSet.Where(x => x.Id != currentConfigId && x.TenantId == tenantId && x.WebUrl == webUrl && !x.NeedToDelete && !x.IsDeleted).ToList().Cast<IRetrievableConfiguration>();
            }
            else
            {
                return dbSet.Where(x => x.TenantId == tenantId && x.WebUrl == webUrl && !x.NeedToDelete && !x.IsDeleted).ToList().Cast<IRetrievableConfiguration>();
            }
        }

        public void SetProcessedItemPosition(System.Guid Id, int? position)
        {
            GetById(Id).ProcessedItemPosition = position;
            context.SaveChanges();
        }

        #endregion

        #region Services

        /// <summary>
        /// Remove from database configuration marked as deleted and ready for deleting
        /// </summary>
        public int RemoveDeletedConfiguration()
        {
            var sql = @"
delete top (@batchDeleteSize) from ScheduledActions
where IsDeleted = 1 and NeedToDelete = 1";

            return DeleteItemsRecursive(sql, new System.Data.SqlClient.SqlParameter("@batchDeleteSize", BatchDeleteItemsSize));
        }

        #endregion
    }
}
