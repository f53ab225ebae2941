using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using EntityFramework.DynamicFilters;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions.HttpTrigger;

namespace zenririx.SPNotifications.DataAccess.Repositories
{
    public class HttpTriggerActionsRepository : GenericRepository<HttpTriggerAction>
    {
        private const string IsDeleted = nameof(HttpTriggerAction.IsDeleted);

        public HttpTriggerActionsRepository(NotificationsContext context) : base(context)
        {
        }

        /// <summary>
        /// The action starts as NotStarted with a UTC creation time, which
        /// GetOverdueActionExecution compares against.
        /// </summary>
        public HttpTriggerAction Add(Guid tenantId, int id, string data)
        {
            var httpTriggerAction = new HttpTriggerAction
            {
                TriggeredActionId = id,
                Status = ActionStatus.NotStarted,
                DataJSON = data,
                TenantId = tenantId,
                CreatedTime = DateTime.UtcNow
            };
            Insert(httpTriggerAction);
            return httpTriggerAction;
        }

        public int Get(int jobsPerTenant, string jobInstanceId, int maxThreadCountPerJobInstance)
        {
            int id = 0;
            // Returns 0 when this instance already runs maxThreadCountPerJobInstance actions or
            // more, or when no action qualifies. Callers must treat 0 as "nothing to run".
            if (maxThreadCountPerJobInstance > dbSet.Where(action => action.JobInstanceId == jobInstanceId && action.Status == ActionStatus.InProgress).Count())
            {
                // The IsDeleted filter is switched off so that soft-deleted (finished) actions
                // count toward each tenant's priority. It is switched back on before returning.
                context.DisableFilter(IsDeleted);
                // A tenant's priority is its number of deleted plus in-progress actions. A lower
                // number wins, so busy tenants yield to quieter ones.
                var t = dbSet.GroupBy(action => action.TenantId)
                             .Select(groupItem => new
                             {
                                 groupItem,
                                 // calculate the tenant priority based on its grouped items
                                 priority = groupItem.Count(y => y.IsDeleted || y.Status == ActionStatus.InProgress)
                             })
                             .SelectMany(gr =>
                                 gr.groupItem.Where(item=>!item.IsDeleted &&(item.Status== ActionStatus.NotStarted || item.Status== ActionStatus.InProgress))
                                 .OrderByDescending(item=>item.Status== ActionStatus.InProgress)
                                 .Take(jobsPerTenant)
                                 .Where(item => item.Status == ActionStatus.NotStarted)
                                .Select(item => new
                                {
                                    item.Id,
                                    // assign the same priority of its group to all the group items
                                    gr.priority
                                }));
                // Across all tenants, the candidate from the lowest-priority group is picked.
                // Among tenants with equal priority, no order is imposed.
                id = t
                    .OrderBy(items=>items.priority).Select(items => items.Id).Take(1).FirstOrDefault();
                context.EnableFilter(IsDeleted);
            }

            return id;
     }


        public List<HttpTriggerAction> GetByStatus(ActionStatus status)
        {
            return dbSet.Where(x => x.Status == status).ToList();
        }

        public HttpTriggerAction GetOverdueActionExecution(int lateExecutionTimeIntervalInMinutes)
        {
            // For example, an interval of 30 at 12:00 UTC selects the oldest undeleted action
            // created at or before 11:30. It returns null if there is none.
            DateTime timeToCheck = DateTime.UtcNow.AddMinutes(-lateExecutionTimeIntervalInMinutes);
            return dbSet
                .Where(x => !x.IsDeleted)
                .Include(x => x.TriggeredAction)
                .ToList()
                .Where(x => x.CreatedTime <= timeToCheck)
                .OrderBy(x=>x.CreatedTime)
                .FirstOrDefault();
        }

        public void MarkInProgress(int jobId, string instanceId)
        {
            // The IsDeleted filter is off so a soft-deleted job can still be found. If no row has
            // jobId, job is null and the next line throws.
            context.DisableFilter(IsDeleted);
            var job = dbSet.FirstOrDefault(x => x.Id == jobId);
            // The change is only tracked by the context and is stored when the context is saved.
            job.Status = ActionStatus.InProgress;
            job.JobInstanceId = instanceId;
            context.EnableFilter(IsDeleted);
        }

        public void MarkPospone(HttpTriggerAction job)
        {
            ChangeStatus(job, ActionStatus.Postponed);
        }

        public void MarkAsFailed(int jobId)
        {
            var job = GetByID(jobId);
            if (job != null)
                ChangeStatus(job, ActionStatus.Failed);
        }

        public void MarkAsNotStarted(int jobId)
        {
            var job = GetByID(jobId);
            if (job != null)
                ChangeStatus(job, ActionStatus.NotStarted);
        }

        private void ChangeStatus(HttpTriggerAction job, ActionStatus status)
        {
            job.Status = status;
        }

        public int CleanupIsDeletedActions(DateTime maxFinishTime)
        {
           // Rows are removed in batches of BatchDeleteItemsSize. Soft-deleted rows with no
           // FinishTime are purged regardless of maxFinishTime.
           return DeleteItemsRecursive("delete top (@batchDeleteSize) from HttpTriggerActions where IsDeleted = 1 and( FinishTime is null or FinishTime < @dateTime)",
                new SqlParameter("@batchDeleteSize", BatchDeleteItemsSize),
                new SqlParameter("@dateTime", maxFinishTime));
        }

        public void DeleteAllByTriggeredActionId(int taId)
        {
            DeleteItemsRecursive("DELETE TOP (@batchDeleteSize) from HttpTriggerActions where TriggeredActionId=@taId",
                 new SqlParameter("@batchDeleteSize", BatchDeleteItemsSize),
                 new SqlParameter("@taId", taId));
        }

        public int SoftDeleteAllByTriggeredActionId(int taId)
        {
            return DeleteItemsRecursive("UPDATE TOP (@batchSize) HttpTriggerActions SET IsDeleted = 1 where TriggeredActionId=@taId",
                 new SqlParameter("@batchSize", BatchDeleteItemsSize),
                 new SqlParameter("@taId", taId));
        }
            
        public void SoftDelete(HttpTriggerAction action)
        {
            action.IsDeleted = true;
        }

        public List<HttpTriggerAction> GetSoftDeletedActions()
        {
            context.DisableFilter(IsDeleted);
            var result = dbSet.Where(x => x.IsDeleted).ToList();
            context.EnableFilter(IsDeleted);
            return result;
        }

        /// <summary>
        /// Completion also soft-deletes the action, so it keeps counting toward its tenant's
        /// priority in Get until it is purged.
        /// </summary>
        public void MakeCompleted(HttpTriggerAction action)
        {
            ChangeStatus(action, ActionStatus.Completed);
            action.FinishTime = DateTime.UtcNow;
            SoftDelete(action);
        }

        public int SetInstanceAllActionsPospone(string instanceId)
        {
            // Only in-progress actions of the given instance become Postponed. Actions in other
            // states are untouched.
            return DeleteItemsRecursive("UPDATE TOP (@batchSize) HttpTriggerActions SET Status = @posponed where Status=@inprogress and JobInstanceId=@instanceId",
                 new SqlParameter("@batchSize", BatchDeleteItemsSize),
                 new SqlParameter("@posponed", ActionStatus.Postponed),
                 new SqlParameter("@inprogress", ActionStatus.InProgress),
                new SqlParameter("@instanceId", instanceId));
        }
    }
}
