using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using zenririx.Common.ServiceData.TriggeringActions.TriggeredActions;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;
using zenririx.SPNotifications.DataAccess.Repositories.Configurations;

namespace zenririx.SPNotifications.DataAccess.Repositories.TriggeringActions.TriggeredActions
{
    public class TriggeredActionsRepository : RetrieveActionConfigurationBaseRepository<TriggeredAction>
    {
        public TriggeredAction GetById(int id)
        {
            // Proxy creation is off only for this one query so the returned entity is a plain
            // object, then switched back on for later queries on the shared context.
            context.Configuration.ProxyCreationEnabled = false;
            var action = context.TriggeredActions.Include(x => x.ExecutingConfigurations).Include(x=>x.ChangeLog).FirstOrDefault(ta => ta.Id == id);
            context.Configuration.ProxyCreationEnabled = true;
            return action;

        }

        public TriggeredAction GetByReferenceId(Guid referenceId)
        {
            context.Configuration.ProxyCreationEnabled = false;
            // An empty referenceId never matches, so Guid.Empty returns null instead of finding
            // rows whose stored ReferenceId is empty.
            var action = context.TriggeredActions.Include(x => x.ExecutingConfigurations).Include(x => x.ChangeLog).FirstOrDefault(ta => Guid.Empty != referenceId && ta.ReferenceId == referenceId);
            context.Configuration.ProxyCreationEnabled = true;
            return action;

        }

        public List<TriggeredAction> GetByTargetListId(Guid targetListId, string listServerRelativeUrl)
        {
            // Unlike GetActiveByListId, this also returns actions flagged NeedToDelete or
            // Disabled.
            context.Configuration.ProxyCreationEnabled = false;
            var actions = context.TriggeredActions.Where(ta => ta.TargetListId == targetListId && ta.TargetListUrl == listServerRelativeUrl).Include(x => x.ChangeLog).ToList();
            context.Configuration.ProxyCreationEnabled = true;
            return actions;

        }

        public TriggeredActionsRepository(NotificationsContext context) : base(context)
        {
        }

        public override List<TriggeredAction> GetBySolutionIdAndWebUrl(Guid solutionId, string webUrl)
        {
            return dbSet.Where(x => x.SolutionId == solutionId 
                                    && x.WebUrl == webUrl 
                                    && !x.NeedToDelete)
                                    .Include(ta => ta.ExecutingConfigurations).ToList();
        }

        public override List<TriggeredAction> GetBySolutionIdAndListUrl(Guid solutionId, string webUrl, string listUrl)
        {
            return dbSet.Where(x => x.SolutionId == solutionId 
                                    && x.WebUrl == webUrl
                                    && x.TargetListUrl == listUrl
                                    && !x.NeedToDelete)
                                    .Include(ta => ta.ExecutingConfigurations).ToList();
        }

        /// <summary>
        /// Tells whether another action on the same solution, tenant and target list shares this
        /// action's change log; always false when the action has no change log.
        /// </summary>
        public bool HasAnyTAReferenceCurrentChangeLog(TriggeredAction currentConfig)
        {
            var actions = dbSet.Where(x => x.Id != currentConfig.Id
                                 && x.SolutionId == currentConfig.SolutionId
                                 && x.TenantId == currentConfig.TenantId
                                 && x.TargetListId == currentConfig.TargetListId);
            bool flag = false;
            if (currentConfig.ChangeLogId.HasValue)
            {
                // Copied to a local so the query compares against a plain value instead of the
                // entity property.
                var currentChangeLogId = currentConfig.ChangeLogId;
                flag = actions.Where(x => currentChangeLogId == x.ChangeLogId).Any();
            }
            return flag;
        }

        /// <summary>
        /// Returns a change log from another live action on the same list (matching id and URL), or
        /// null; with several candidates, which one comes back is not defined because there is no
        /// ordering.
        /// </summary>
        public ChangeLog GetAnyTAChangeLogExceptCurrent(TriggeredAction currentConfig)
        {
            var actions = dbSet.Where(x => x.Id != currentConfig.Id
                                 && x.SolutionId == currentConfig.SolutionId
                                 && x.TenantId == currentConfig.TenantId
                                 && x.TargetListId == currentConfig.TargetListId
                                 && x.TargetListUrl == currentConfig.TargetListUrl
                                 && !x.NeedToDelete
                                 && x.ChangeLogId!=null);
            return actions.Select(x=>x.ChangeLog).FirstOrDefault();
        }

        public override List<TriggeredAction> GetByPublishDataId(int id)
        {
            var actions =  dbSet.Where(x => x.PublishDataId == id
                                                && !x.NeedToDelete).ToList();
            return actions;
        }

        /// <summary>
        /// An unknown id is ignored. Pass false to set the status without counting another failure,
        /// e.g. FailureCount 2 stays 2.
        /// </summary>
        public void MarkFailed(int actionId, bool increaseFailureCounter = true)
        {
            // GetById loads with proxies off, so the change is picked up by SaveChanges through
            // snapshot change detection.
            var triggeredAction = GetById(actionId);
            if (triggeredAction != null)
            {
                if (increaseFailureCounter)
                {
                    triggeredAction.FailureCount++;
                }
                triggeredAction.Status = ActionStatus.Failed;
                context.SaveChanges();
            }
        }

        public void MarkAsCompleted(int actionId)
        {
            var triggeredAction = GetById(actionId);
            if (triggeredAction != null)
            {
                triggeredAction.Status = ActionStatus.Completed;
                context.SaveChanges();
            }

        }

        public List<TriggeredAction> GetActiveByListId(Guid listId, string listServerRelativeUrl)
        {
            // Ordered by Trigger so callers get the actions for a list in a fixed sequence.
            return dbSet.Where(x => x.TargetListId == listId
                                    && x.TargetListUrl == listServerRelativeUrl
                                    && !x.NeedToDelete
                                    && !x.Disabled).Include(x=>x.ChangeLog).OrderBy(x => x.Trigger).ToList();
        }

        /// <summary>
        /// A null id returns every matching configuration; otherwise the configuration with that id
        /// is left out. The id must be convertible to int.
        /// </summary>
        public override IEnumerable<IRetrievableConfiguration> GetByWebUrlAndTenantIdExept(dynamic id, Guid tenantId, string webUrl)
        {
            if (id != null)
            {
                int currentConfigId = (int)id;
                return dbSet.Where(x => x.Id != currentConfigId
                                        && x.TenantId == tenantId
                                        && x.WebUrl == webUrl
                                        && !x.NeedToDelete
                                        && !x.IsDeleted).ToList().Cast<IRetrievableConfiguration>();
            }

            return dbSet.Where(x => x.TenantId == tenantId
                                    && x.WebUrl == webUrl
                                    && !x.NeedToDelete
                                    && !x.IsDeleted).ToList().Cast<IRetrievableConfiguration>();
        }

        /// <summary>
        /// Only rows that are both IsDeleted and NeedToDelete are purged, in batches of
        /// BatchDeleteItemsSize.
        /// </summary>
        public int RemoveDeletedConfiguration()
        {
            return DeleteItemsRecursive(@"
delete top (@batchDeleteSize) from TriggeredActions
where IsDeleted = 1 and NeedToDelete = 1",
                new System.Data.SqlClient.SqlParameter("@batchDeleteSize", BatchDeleteItemsSize)
            );
        }

    }
}
