/*
 * Stores HTTP-trigger action rows and lets job instances claim them one at a time. ClaimNext asks
 * GetCandidateIds for up to five NotStarted ids, ranked so that tenants with fewer in-progress or
 * soft-deleted rows come first. It then tries each id with TryClaim, whose conditional UPDATE lets
 * only one instance win a row. ChangeStatus, SoftDelete and MakeCompleted only change tracked
 * entities, so they reach the database when the context's changes are saved. The batch SQL methods
 * run directly through DeleteItemsRecursive. The IsDeleted dynamic filter is switched off around
 * queries that must see soft-deleted rows.
 */
using EntityFramework.DynamicFilters;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions.HttpTrigger;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.SqlServer;
using System.Data.SqlClient;
using System.Linq;

namespace zenririx.SPNotifications.DataAccess.Repositories
{
    public partial class HttpTriggerActionsRepository: GenericRepository<HttpTriggerAction>
    {
        /// <summary>
        /// Name of the dynamic filter that hides soft-deleted rows; disabling it makes those rows
        /// visible to queries.
        /// </summary>
        private const string IsDeleted = "IsDeleted";
        /// <summary>
        /// Caps how many ids one ClaimNext call will try to claim.
        /// </summary>
        private const int ClaimCandidatesCount = 5;

        public HttpTriggerActionsRepository(NotificationsContext context):base(context)
        {

        }

        public HttpTriggerAction Add(Guid tenantId, int id, string data)
        {
            // New rows start as NotStarted, which is the only status GetCandidateIds offers for
            // claiming.
            var action = new HttpTriggerAction
            {
                TriggeredActionId = id,
                Status = ActionStatus.NotStarted,
                DataJSON = data,
                TenantId = tenantId,
                CreatedTime = DateTime.UtcNow
            };
            Insert(action);
            return action;
        }

        public int ClaimNext(int jobsPerTenant, string jobInstanceId, int maxThreadCountPerJobInstance)
        {
            // Candidates arrive in priority order, so the first successful claim is the best
            // available one.
            var candidates = GetCandidateIds(jobsPerTenant, jobInstanceId, maxThreadCountPerJobInstance);

            foreach (var candidate in candidates)
            {
                // A claim fails when another instance updated the row after the candidate query
                // ran, so the next candidate is tried instead.
                if (TryClaim(candidate, jobInstanceId))
                {
                    return candidate;
                }
            }

            // Zero means nothing was claimed, either because there were no candidates or because
            // every claim failed.
            return 0;
        }

        private List<int> GetCandidateIds(int jobsPerTenant, string jobInstanceId, int maxThreadCountPerJobInstance)
        {
            // The instance is full when its in-progress count reaches the limit; for example, with
            // a limit of 4 and 4 rows in progress, no candidates are returned.
            if (maxThreadCountPerJobInstance <= dbSet.Where(action => action.JobInstanceId == jobInstanceId &&
                action.Status == ActionStatus.InProgress).Count())
            {
                return new List<int>();
            }

            // The filter is off so each tenant's priority count includes soft-deleted rows; the
            // finally block restores it even if the query throws.
            context.DisableFilter(IsDeleted);

            try
            {
                // Per tenant, the tenant's in-progress rows are ordered first and the rest follow
                // by Id, then jobsPerTenant rows are taken and only the NotStarted ones are kept.
                // With jobsPerTenant 3 and 2 in progress, one NotStarted row survives; with 3 in
                // progress, none does. Survivors are then ordered by tenant priority and Id.
                var candidateIds = dbSet.GroupBy(action => action.TenantId)
                    .Select(groupItem => new
                    {
                        groupItem,
                        priority = groupItem.Count(y => y.IsDeleted || y.Status == ActionStatus.InProgress)
                    })
                    .SelectMany(gr => gr.groupItem
                        .Where(item => !item.IsDeleted && (item.Status == ActionStatus.NotStarted || item.Status == ActionStatus.InProgress))
                        .OrderByDescending(y => y.Status == ActionStatus.InProgress)
                        .ThenBy(y => y.Id)
                        .Take(jobsPerTenant)
                        .Where(item => item.Status == ActionStatus.NotStarted)
                        .Select(groupItem => new { groupItem.Id, gr.priority }))
                    .OrderBy(items => items.priority)
                    .ThenBy(items => items.Id)
                    .Select(items => items.Id)
                    .Take(ClaimCandidatesCount)
                    .ToList();

                return candidateIds;
            }
            finally
            {
                context.EnableFilter(IsDeleted);
            }
        }

        private bool TryClaim(int actionId, string jobInstanceId)
        {
            // Transient SQL failures are retried; rerunning the UPDATE still matches one row,
            // because the row is then InProgress for this same instance.
            var strategy = new SqlAzureExecutionStrategy();
            return strategy.Execute(() =>
            {
                // A row matches only if it is not deleted and is either NotStarted or already
                // InProgress under this instance.
                const string Query =
                @"UPDATE HttpTriggerActions SET Status = @inProgress, JobInstanceId = @instanceId
                WHERE Id = @actionId AND IsDeleted = 0
                    AND (Status = @notStarted OR (Status = @inProgress AND JobInstanceId = @instanceId))"; // retry too large/long running actions in case previous instance died
                var parameters = new[]
                {
                    new SqlParameter("@actionId", actionId),
                    new SqlParameter("@instanceId", jobInstanceId),
                    new SqlParameter("@notStarted", System.Data.SqlDbType.Int) { Value = (int)ActionStatus.NotStarted },
                    new SqlParameter("@inProgress", System.Data.SqlDbType.Int) { Value = (int)ActionStatus.InProgress }
                };
                // Exactly one affected row means this instance now owns the action.
                return this.context.Database.ExecuteSqlCommand(Query, parameters) == 1;
            });
        }

        public List<HttpTriggerAction> GetByStatus(ActionStatus status)
        {
            return dbSet.Where(x => x.Status == status).ToList();
        }

        public HttpTriggerAction GetOverdueActionExecution(int lateExecutionTimeIntervalInMinutes)
        {
            DateTime timeToCheck = DateTime.UtcNow.AddMinutes(-1 * lateExecutionTimeIntervalInMinutes);
            // Every non-deleted row is loaded with its TriggeredAction, and the age check runs in
            // memory. It returns the oldest row created at least the given number of minutes ago,
            // or null if there is none.
            return
                dbSet.Where(x => !x.IsDeleted).Include(x => x.TriggeredAction).ToList().Where(x => x.CreatedTime <= timeToCheck).OrderBy(x => x.CreatedTime).FirstOrDefault();
        }

        public void MarkPospone(HttpTriggerAction job)
        {
            ChangeStatus(job, ActionStatus.Postponed);
        }

        public void MarkAsFailed(int jobId)
        {
            // An unknown id is ignored without error.
            var job = GetByID(jobId);
            if (job != null) 
            {
                ChangeStatus(job, ActionStatus.Failed);
            }
        }

        public void MarkAsNotStarted(int jobId)
        {
            var job = GetByID(jobId);
            if (job != null)
            {
                ChangeStatus(job, ActionStatus.NotStarted);
            }
        }
        private void ChangeStatus(HttpTriggerAction job, ActionStatus status)
        {
            job.Status = status;
        }

        public int CleanupIsDeletedActions(DateTime maxFinishTime)
        {
            // Soft-deleted rows are removed for good in batches when FinishTime is missing or
            // earlier than the cutoff.
            return DeleteItemsRecursive("delete top (@batchDeleteSize) from HttpTriggerActions where IsDeleted = 1 and( FinishTime is null or FinishTime < @dateTime)",
                new[] {
                            new SqlParameter("@batchDeleteSize", BatchDeleteItemsSize),
                        new SqlParameter("@dateTime", maxFinishTime)
                });
        }

        public void DeleteAllByTriggeredActionId(int taId)
        {
               DeleteItemsRecursive("DELETE TOP (@batchDeleteSize) from HttpTriggerActions where TriggeredActionId=@taId",
                new[] {
                    new SqlParameter("@batchDeleteSize", BatchDeleteItemsSize),
                     new SqlParameter("@taId", taId)
                });
        }

        public int SoftDeleteAllByTriggeredActionId(int taId)
        {
            // This sets IsDeleted in SQL, so entities already tracked in the context keep their
            // old value.
            return  DeleteItemsRecursive("UPDATE TOP (@batchSize) HttpTriggerActions SET IsDeleted = 1 where TriggeredActionId=@taId",
                new[] {
                    new SqlParameter("@batchSize", BatchDeleteItemsSize),
                     new SqlParameter("@taId", taId)
                });
        }

        public void SoftDelete(HttpTriggerAction action)
        {
            action.IsDeleted = true;
        }

        public List<HttpTriggerAction> GetSoftDeletedActions()
        {
            // Turning the filter off exposes soft-deleted rows; it is turned back on after the
            // list is materialised.
            context.DisableFilter(IsDeleted);
            var list = dbSet.Where(x => x.IsDeleted).ToList();
            context.EnableFilter(IsDeleted);
            return list;
        }

        public void MakeCompleted(HttpTriggerAction action)
        {
            // Completion also stamps FinishTime and soft-deletes the row, so
            // CleanupIsDeletedActions removes it once the cutoff passes that time.
            ChangeStatus(action, ActionStatus.Completed);
            action.FinishTime = DateTime.UtcNow;
            SoftDelete(action);
        }

        public int SetInstanceAllActionsPospone(string instanceId)
        {
            // This instance's in-progress rows become Postponed in batches. They then stop
            // counting toward its thread limit, and they are no longer offered as candidates,
            // since only NotStarted rows are.
            return DeleteItemsRecursive("UPDATE TOP (@batchSize) HttpTriggerActions SET Status = @posponed where Status=@inprogress and JobInstanceId=@instanceId", 
                    new[] {
                        new SqlParameter("@batchSize", BatchDeleteItemsSize),
                        new SqlParameter("@posponed", ActionStatus.Postponed),
                        new SqlParameter("@inprogress", ActionStatus.InProgress),
                        new SqlParameter("@instanceId", instanceId)
                        }
                    );
        }
    }
}
