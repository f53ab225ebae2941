/*
 * Data access for triggered actions: lookups by id, reference id, solution, web, list or publish
 * data, with soft-delete and disabled flags filtered out of most queries. GetById loads an action
 * with its executing configurations and change log, and the status methods reuse it before saving
 * changes. Change-log helpers compare the current action with others on the same solution, tenant
 * and target list. RemoveDeletedConfiguration hard-deletes rows already marked both deleted and
 * pending deletion, in batches.
 */
using zenririx.Common.ServiceData.TriggeringActions.TriggeredActions;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;
using zenririx.SPNotifications.DataAccess.Models;
using zenririx.SPNotifications.DataAccess.Repositories.Configurations;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;

namespace zenririx.SPNotifications.DataAccess.Repositories.TriggeringActions.TriggeredActions
{
    public partial class TriggeredActionsRepository : RetrieveActionConfigurationBaseRepository<TriggeredAction>
    {
        /// <summary>
        /// Proxy creation is switched off only for this query so the result is a plain entity
        /// instead of a proxy type, then switched back on for later queries on the shared context.
        /// </summary>
        public TriggeredAction GetById(int id)
        {
            context.Configuration.ProxyCreationEnabled = false;

            var result = context.TriggeredActions.Include(x => x.ExecutingConfigurations).Include(x => x.ChangeLog).FirstOrDefault(ta => ta.Id == id);

            context.Configuration.ProxyCreationEnabled = true;

            return result;
        }

        /// <summary>
        /// The Guid.Empty guard inside the query makes an empty reference id always return null
        /// instead of matching rows whose ReferenceId is empty.
        /// </summary>
        public TriggeredAction GetByReferenceId(Guid referenceId)
        {
            context.Configuration.ProxyCreationEnabled = false;

            var result = context.TriggeredActions.Include(x => x.ExecutingConfigurations).Include(x => x.ChangeLog).FirstOrDefault(ta => Guid.Empty != referenceId && ta.ReferenceId == referenceId);

            context.Configuration.ProxyCreationEnabled = true;

            return result;
        }

        public TriggeredActionsRepository(NotificationsContext context) : base(context) { }

        public override List<TriggeredAction> GetBySolutionIdAndWebUrl(Guid solutionId, string webUrl)
        {
            return dbSet.Where(x => x.SolutionId == solutionId && x.WebUrl == webUrl && !x.NeedToDelete).Include(ta => ta.ExecutingConfigurations).ToList();
        }

        public override List<TriggeredAction> GetBySolutionIdAndListUrl(Guid solutionId, string webUrl, string listUrl)
        {
            return dbSet.Where(x => x.SolutionId == solutionId &&
                                    x.WebUrl == webUrl &&
                                    x.TargetListUrl == listUrl &&
                                    !x.NeedToDelete).Include(ta => ta.ExecutingConfigurations).ToList();
        }

        /// <summary>
        /// Returns true only when another action in the same solution, tenant and target list
        /// points at the same change log id; an action without a change log gives false. Unlike the
        /// next method, actions pending deletion also count.
        /// </summary>
        public bool HasAnyTAReferenceCurrentChangeLog(TriggeredAction currentConfig)
        {
            var isDistinct = false;

            if (currentConfig.ChangeLogId.HasValue)
            {
                var currentChangeLogId = currentConfig.ChangeLogId;

                isDistinct = dbSet.Where(x => x.Id != currentConfig.Id &&
                                             x.SolutionId == currentConfig.SolutionId &&
                                             x.TenantId == currentConfig.TenantId &&
                                             x.TargetListId == currentConfig.TargetListId &&
                                             currentChangeLogId == x.ChangeLogId).Any();
            }

            return isDistinct;
        }

        /// <summary>
        /// Finds a change log that another live action on the same list can share: it also matches
        /// the list URL, skips actions pending deletion and those without a change log, and returns
        /// null if none is found.
        /// </summary>
        public ChangeLog GetAnyTAChangeLogExceptCurrent(TriggeredAction currentConfig)
        {
            var changelog = dbSet.Where(x => x.Id != currentConfig.Id &&
                                             x.SolutionId == currentConfig.SolutionId &&
                                             x.TenantId == currentConfig.TenantId &&
                                             x.TargetListId == currentConfig.TargetListId &&
                                             x.TargetListUrl == currentConfig.TargetListUrl &&
                                             !x.NeedToDelete && null != x.ChangeLogId).
                                    Select(x => x.ChangeLog).FirstOrDefault();
            return changelog;
        }

        public override List<TriggeredAction> GetByPublishDataId(int id)
        {
            return dbSet.Where(x => x.PublishDataId == id && !x.NeedToDelete).ToList();
        }

        /// <summary>
        /// An unknown id does nothing. With the default argument a failure also raises the counter,
        /// e.g. FailureCount 2 becomes 3; passing false only sets the status.
        /// </summary>
        public void MarkFailed(int actionId, bool increaseFailureCounter = true)
        {
            var config = GetById(actionId);
            if (config != null)
            {
                if (increaseFailureCounter)
                {
                    config.FailureCount = config.FailureCount + 1;
                }
                config.Status = ActionStatus.Failed;
                context.SaveChanges();
            }
        }

        public void MarkAsCompleted(int actionId)
        {
            var config = GetById(actionId);
            if (config != null)
            {
                config.Status = ActionStatus.Completed;
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Enabled, non-pending actions on one list, matched by both id and server-relative URL,
        /// come back sorted by Trigger so callers see a stable order.
        /// </summary>
        public List<TriggeredAction> GetActiveByListId(Guid listId, string listServerRelativeUrl)
        {
            return dbSet.Where(x => x.TargetListId == listId && x.TargetListUrl == listServerRelativeUrl && !x.NeedToDelete && !x.Disabled).Include(x => x.ChangeLog).OrderBy(x => x.Trigger).ToList();
        }

        public Dictionary<int, ConfigurationRunState> GetRunStates(IEnumerable<int> ids)
        {
            // The ids are materialised into a list so the Contains call can be translated into the
            // SQL query. Ids with no matching row simply have no entry in the dictionary.
            var idsList = ids.ToList();
            return dbSet.Where(x => idsList.Contains(x.Id)).Select(x => new { x.Id, x.Info, x.Disabled, x.NeedToDelete, x.IsDeleted })
                .ToList().ToDictionary(x => x.Id, x => new ConfigurationRunState { Info = x.Info, Disabled = x.Disabled, NeedToDelete = x.NeedToDelete, IsDeleted = x.IsDeleted });
        }

        public override IEnumerable<IRetrievableConfiguration> GetByWebUrlAndTenantIdExept(dynamic id, Guid tenantId, string webUrl)
        {
            // A null id means nothing is excluded. Otherwise the dynamic value is converted to int
            // in a local first, because a dynamic value cannot be used inside the query
            // expression.
            if (id != null)
            {
                int currentConfigId = id;
                return dbSet.Where(x => x.Id != currentConfigId && x.TenantId == tenantId && x.WebUrl == webUrl && !x.NeedToDelete && !x.IsDeleted).ToList().Cast<IRetrievableConfiguration>();
            }
            else
            {
                return dbSet.Where(x => x.TenantId == tenantId && x.WebUrl == webUrl && !x.NeedToDelete && !x.IsDeleted).ToList().Cast<IRetrievableConfiguration>();
            }
        }

        /// <summary>
        /// Only rows flagged both IsDeleted and NeedToDelete are removed, at most
        /// BatchDeleteItemsSize per DELETE statement, with the repeated execution left to
        /// DeleteItemsRecursive.
        /// </summary>
        public int RemoveDeletedConfiguration()
        {
            return DeleteItemsRecursive(@"
delete top (@batchDeleteSize) from TriggeredActions
where IsDeleted = 1 and NeedToDelete = 1",
                                        new SqlParameter("@batchDeleteSize", BatchDeleteItemsSize));
        }
    }
}
