/*
 * Hands out queued HTTP trigger actions to job instances. Get picks a NotStarted action from the
 * tenant with the fewest deleted or running actions, then claims it with a conditional update.
 * MarkInProgress sets the same fields on a tracked entity. Both turn off the IsDeleted filter
 * around their queries and turn it back on afterwards.
 */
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
    public partial class HttpTriggerActionsRepository : GenericRepository<HttpTriggerAction>
    {
        /// <summary>
        /// Returns the claimed action id, or 0 when the instance is at its thread limit, nothing is
        /// eligible, or another caller claimed the row first.
        /// </summary>
        public int Get(int jobsPerTenant, string jobInstanceId, int maxThreadCountPerJobInstance)
        {
            int id = 0;
            // This is the capacity check: with a limit of 4 and 4 actions already InProgress under
            // this instance, nothing is picked.
            if (maxThreadCountPerJobInstance > dbSet.Where(action => action.JobInstanceId == jobInstanceId && action.Status == ActionStatus.InProgress).Count())
            {
                // Deleted rows must be visible here so that they count toward tenant priority.
                context.DisableFilter(IsDeleted);
                // For each tenant, running actions sort first and only jobsPerTenant items are
                // taken before the NotStarted ones are kept. With 2 per tenant, 1 running and 3
                // waiting actions yield one candidate, and 2 running actions yield none.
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
                // The tenant with the lowest priority wins, and FirstOrDefault gives 0 when there
                // is no candidate. The query runs here, while the filter is still off.
                id = t
                    .OrderBy(items=>items.priority).Select(items => items.Id).Take(1).FirstOrDefault();
                context.EnableFilter(IsDeleted);
                // The chosen action is claimed for this instance only if it is still NotStarted.
                if (id != 0 && context.Database.ExecuteSqlCommand("UPDATE HttpTriggerActions SET Status = @inprogress, JobInstanceId = @instanceId where Id=@id and Status=@notstarted",
                        new SqlParameter("@inprogress", ActionStatus.InProgress),
                        new SqlParameter("@instanceId", (object)jobInstanceId ?? DBNull.Value),
                        new SqlParameter("@id", id),
                        new SqlParameter("@notstarted", ActionStatus.NotStarted)) == 0)
                    id = 0;
            }

            return id;
     }

        public void MarkInProgress(int jobId, string instanceId)
        {
            // This lets deleted rows be found by id as well.
            context.DisableFilter(IsDeleted);
            var job = dbSet.FirstOrDefault(x => x.Id == jobId);
            // These changes reach the database only when the context saves.
            job.Status = ActionStatus.InProgress;
            job.JobInstanceId = instanceId;
            context.EnableFilter(IsDeleted);
        }
    }
}
