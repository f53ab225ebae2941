/*
 * Stores and schedules Action work items through the Entity Framework context and dbSet it
 * inherits from GenericRepository. Add queues an action with its lock rows, Get picks a fair batch
 * per tenant, and worker instances then claim with TryClaim and drop claims with ReleaseClaim or
 * ReleaseInstanceClaims. Status helpers only change tracked entities, so the caller must save the
 * context afterwards; PostponeAction is the one that saves itself. Finished actions are
 * soft-deleted through IsDeleted, a dynamic filter that is switched off around queries that must
 * see those rows and then purged in batches.
 */
using EntityFramework.DynamicFilters;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Action = zenririx.SPNotifications.DataAccess.Entities.Action;

namespace zenririx.SPNotifications.DataAccess.Repositories
{
    public class ActionsRepository : GenericRepository<Action>
    {
        /// <summary>
        /// Name of the dynamic filter passed to DisableFilter and EnableFilter; it has to match the
        /// filter name registered on the context.
        /// </summary>
        private const string IsDeleted = "IsDeleted";

        public ActionsRepository(NotificationsContext context) : base(context)
        {
        }

        /// <summary>
        /// Creates a NotStarted action stamped with the current UTC time and links one Lock row for
        /// each lock value, reusing an existing row when the value is already present.
        /// </summary>
        public Action Add(Guid tenantId, Entities.ActionType actionType, string[] lockValues, string hash)
        {
            var action = new Action { ActionType = actionType, Status = Entities.ActionStatus.NotStarted, Hash = hash, TenantId = tenantId, CreatedTime = DateTime.UtcNow };
            Insert(action);

            // The SQL inserts the value only when no Locks row holds it, and HOLDLOCK keeps that
            // key range locked so two concurrent callers cannot both insert it; the trailing
            // select then returns the row, new or old, so First always finds one. A null value is
            // stored as an empty string.
            foreach (var lockValue in lockValues)
            {
                // always choose one records for the same Value
                var @lock = context.Lock.SqlQuery("INSERT INTO [Locks](Value) " +
                                                        "SELECT l.Value " +
                                                        "FROM (select @value as Value) l " +
                                                        "LEFT JOIN Locks locks WITH (HOLDLOCK) ON l.Value = locks.Value " +
                                                        "Where locks.Value IS NULL " +
                                                        "select * " +
                                                        "from [Locks] " +
                                                        "where [Value] = @value",
                                                        new System.Data.SqlClient.SqlParameter("@value", lockValue ?? string.Empty))
                    .First();

                action.Locks.Add(@lock);
            }

            return action;
        }

        public bool HasNotStartedActions(string hash)
        {
            // True when at least one NotStarted action, deleted or not as the context filter
            // allows, carries the given hash.
            return dbSet.Where(x => x.Hash == hash && x.Status == Entities.ActionStatus.NotStarted).Any();
        }

        public List<Action> Get(int count, int priorityTimeIntervalInMinutes, int jobsPerTenant)
        {
            // The filter must be off here because the tenant priority below counts soft-deleted,
            // finished actions; with it on, every priority would be zero.
            context.DisableFilter(IsDeleted);
            var timeToCheck = DateTime.UtcNow.AddMinutes(-priorityTimeIntervalInMinutes);
            // Priority is how many actions the tenant finished and soft-deleted within the last
            // priorityTimeIntervalInMinutes. With an interval of 30, a tenant with 5 recent
            // completions gets 5 and one with none gets 0, and lower priority is served first.
            var groupItems = dbSet.GroupBy(action => action.TenantId).Select(groupItem => new { groupItem, priority = groupItem.Count(y => y.IsDeleted && y.FinishTime.HasValue && y.FinishTime >= timeToCheck) });

            // Per tenant, keep live actions that are neither Completed nor Postponed and have
            // failed fewer than 10 times, keep one per hash (in-progress first, else lowest Id),
            // order in-progress first then by ActionType and Id, and take jobsPerTenant. Across
            // tenants, order by priority, in-progress and Id, take count and load Locks. With
            // jobsPerTenant 2 and count 3, a priority-0 tenant supplies two actions and a
            // priority-5 tenant the third.
            var actions = groupItems.SelectMany(gr =>
               gr.groupItem
                    .Where(item => !item.IsDeleted && item.Status != Entities.ActionStatus.Completed
                                                     && item.Status != Entities.ActionStatus.Postponed
                                                     && item.FailureCount < 10)
                    .GroupBy(x => x.Hash)
                    .SelectMany(x => x.OrderByDescending(y => y.Status == Entities.ActionStatus.InProgress).ThenBy(y => y.Id).Take(1))
                    .OrderByDescending(y => y.Status == Entities.ActionStatus.InProgress)
                    .ThenBy(y => y.ActionType)
                    .ThenBy(y => y.Id)
                    .Take(jobsPerTenant)
                    .Select(groupItem => new { groupItem, priority = gr.priority }))
            .OrderBy(items => items.priority)
            .ThenByDescending(items => items.groupItem.Status == Entities.ActionStatus.InProgress)
            .ThenBy(items => items.groupItem.Id)
            .Select(items => items.groupItem)
            .Take(count)
            .Include(x => x.Locks)
            .ToList();

            // Restores the filter so later queries on this shared context hide soft-deleted rows
            // again.
            context.EnableFilter(IsDeleted);

            return actions;
        }

        /// <summary>
        /// Atomically sets JobInstanceId when the action is still claimable and is unclaimed,
        /// already held by this instance, or held by an instance with no online Actions heartbeat
        /// within offlineThresholdMinutes. Returns the claimed row's status from OUTPUT, or null
        /// when nothing was updated. The strategy retries transient failures, and a rerun by the
        /// same instance matches again.
        /// </summary>
        public Entities.ActionStatus? TryClaim(int actionId, string instanceId, int offlineThresholdMinutes)
        {
            var strategy = new System.Data.Entity.SqlServer.SqlAzureExecutionStrategy();
            return strategy.Execute(() =>
            {
                const string sql = @"UPDATE Actions SET JobInstanceId = @instanceId
                OUTPUT inserted.Status
                WHERE Id = @actionId AND IsDeleted = 0 AND Status <> @completed AND Status <> @postponed AND FailureCount < 10
                    AND (JobInstanceId IS NULL OR JobInstanceId = @instanceId OR NOT EXISTS (
                        SELECT 1 FROM TimerJobsHeartbeats
                        WHERE TimerJobsHeartbeats.InstanceId = Actions.JobInstanceId AND TimerJobsHeartbeats.JobType = @jobType
                            AND TimerJobsHeartbeats.IsOnline = 1
                            AND TimerJobsHeartbeats.LastHeartbeat >= DATEADD(MINUTE, -@offlineThresholdMinutes, GETUTCDATE())))";
                var parameters = new[]
                {
                    new System.Data.SqlClient.SqlParameter("@actionId", actionId),
                    new System.Data.SqlClient.SqlParameter("@instanceId", instanceId),
                    new System.Data.SqlClient.SqlParameter("@completed", Entities.ActionStatus.Completed),
                    new System.Data.SqlClient.SqlParameter("@postponed", Entities.ActionStatus.Postponed),
                    new System.Data.SqlClient.SqlParameter("@jobType", Entities.TimerJobsHeartbeat.JobType.Actions),
                    new System.Data.SqlClient.SqlParameter("@offlineThresholdMinutes", offlineThresholdMinutes)
                };
                var result = context.Database.SqlQuery<int>(sql, parameters).ToList();
                return result.Count > 0 ? (Entities.ActionStatus?)result[0] : null;
            });
        }

        /// <summary>
        /// Clears the claim only while this instance still holds it, so a release after another
        /// instance has taken over changes nothing.
        /// </summary>
        public void ReleaseClaim(int actionId, string instanceId)
        {
            var strategy = new System.Data.Entity.SqlServer.SqlAzureExecutionStrategy();
            strategy.Execute(() =>
            {
                const string sql = "UPDATE Actions SET JobInstanceId = NULL WHERE Id = @actionId AND JobInstanceId = @instanceId AND IsDeleted = 0";
                var parameters = new[]
                {
                    new System.Data.SqlClient.SqlParameter("@actionId", actionId),
                    new System.Data.SqlClient.SqlParameter("@instanceId", instanceId)
                };
                context.Database.ExecuteSqlCommand(sql, parameters);
            });
        }

        /// <summary>
        /// Clears every claim held by the instance in batches of BatchDeleteItemsSize rows, handing
        /// the batched statement to DeleteItemsRecursive and returning its result.
        /// </summary>
        public int ReleaseInstanceClaims(string instanceId)
        {
            return DeleteItemsRecursive("UPDATE TOP (@batchSize) Actions SET JobInstanceId = NULL WHERE JobInstanceId = @instanceId AND IsDeleted = 0",
                new System.Data.SqlClient.SqlParameter[]
                {
                    new System.Data.SqlClient.SqlParameter("@batchSize", BatchDeleteItemsSize),
                    new System.Data.SqlClient.SqlParameter("@instanceId", instanceId)
                });
        }

        public Action GetOverdueActionExecution(int lateExecutionTimeIntervalInMinutes)
        {
            var timeToCheck = DateTime.UtcNow.AddMinutes(-lateExecutionTimeIntervalInMinutes);
            // IsDeleted is filtered in SQL and the rest in memory: this is the oldest live action
            // created at or before now minus the interval, excluding those at exactly 10 failures.
            // With an interval of 60, an action created 90 minutes ago qualifies.
            return dbSet.Where(x => !x.IsDeleted).ToList().Where(x => x.FailureCount != 10 && x.CreatedTime <= timeToCheck).OrderBy(x => x.CreatedTime).FirstOrDefault();
        }

        public Action GetFailedNeedToDeleteAction()
        {
            var deleteActionsTypes = new[]
            {
                Entities.ActionType.DeleteAggregation,
                Entities.ActionType.DeleteMetadata,
                Entities.ActionType.DeleteCalculatedExpression,
                Entities.ActionType.DeleteTriggeredAction,
                Entities.ActionType.SoftDeleteAggregation,
                Entities.ActionType.SoftDeleteMetadata,
                Entities.ActionType.SoftDeleteCalculatedExpression,
                Entities.ActionType.SoftDeleteTriggeredAction,
                Entities.ActionType.DisableAggregation,
                Entities.ActionType.DisableMetadata,
                Entities.ActionType.DisableCalculatedExpression,
                Entities.ActionType.DisableTriggeredAction
            };

            // Finds the first live delete, soft-delete or disable action whose FailureCount is
            // exactly 10, the point at which Get and TryClaim stop picking it up.
            return dbSet.Where(x => !x.IsDeleted).ToList().Where(x => x.FailureCount == 10 && deleteActionsTypes.Contains(x.ActionType)).FirstOrDefault();
        }

        public void MarkInProgress(Action job)
        {
            ChangeStatus(job, Entities.ActionStatus.InProgress);
        }

        /// <summary>
        /// An unknown id is ignored. Each call adds one failure, and after the tenth the action
        /// drops out of Get and TryClaim.
        /// </summary>
        public void MarkAsFailed(int jobId)
        {
            var job = GetByID(jobId);
            if (job != null)
            {
                job.FailureCount++;
                ChangeStatus(job, Entities.ActionStatus.Failed);
            }
        }

        /// <summary>
        /// Only sets the property; the change is written when the caller saves the context.
        /// </summary>
        private void ChangeStatus(Action job, Entities.ActionStatus status)
        {
            job.Status = status;
        }

        /// <summary>
        /// Hard-deletes soft-deleted actions that finished before maxFinishTime or have no finish
        /// time, one batch at a time.
        /// </summary>
        public int CleanupIsDeletedActions(DateTime maxFinishTime)
        {
            return DeleteItemsRecursive(@"delete top (@batchDeleteSize) from Actions where IsDeleted = 1 and( FinishTime is null or FinishTime < @dateTime)",
                new System.Data.SqlClient.SqlParameter[] {
                    new System.Data.SqlClient.SqlParameter("@batchDeleteSize", BatchDeleteItemsSize),
                    new System.Data.SqlClient.SqlParameter("@dateTime", maxFinishTime) });
        }

        /// <summary>
        /// Raw SQL bypasses the context filter, so this also removes soft-deleted actions that
        /// share the hash; only the given action survives.
        /// </summary>
        public void DeleteAllActionsByHashExcept(Action action)
        {
            DeleteItemsRecursive(@"delete top (@batchDeleteSize) from Actions where Hash = @hash and Id <> @actionId",
              new System.Data.SqlClient.SqlParameter[] {
                    new System.Data.SqlClient.SqlParameter("@batchDeleteSize", BatchDeleteItemsSize),
                    new System.Data.SqlClient.SqlParameter("@hash", action.Hash),
                    new System.Data.SqlClient.SqlParameter("@actionId", action.Id)});
        }

        /// <summary>
        /// Once saved, the action disappears from every query that runs with the IsDeleted filter
        /// on.
        /// </summary>
        public void SoftDelete(Action action)
        {
            action.IsDeleted = true;
        }

        public Action GetActionForExecution(int id)
        {
            // With the filter on, a soft-deleted action yields null here.
            return dbSet.Where(x => x.Id == id).Include(x => x.Locks).FirstOrDefault();
        }

        public List<Entities.Lock> GetLocksByActionId(int id)
        {
            var dbAction = dbSet.Include(x => x.Locks).FirstOrDefault(x => x.Id == id);

            // Null when no action has this id.
            return dbAction?.Locks.ToList();
        }

        public List<Action> GetSoftDeletedActions()
        {
            // The filter is switched off because these are exactly the rows it hides.
            context.DisableFilter(IsDeleted);
            var actions = dbSet.Where(x => x.IsDeleted).ToList();

            context.EnableFilter(IsDeleted);

            return actions;
        }

        /// <summary>
        /// Completed actions are soft-deleted with a finish time, which makes them count toward
        /// tenant priority in Get and eligible for CleanupIsDeletedActions.
        /// </summary>
        public void MakeCompleted(Action action)
        {
            ChangeStatus(action, Entities.ActionStatus.Completed);
            action.FinishTime = DateTime.UtcNow;

            SoftDelete(action);
        }

        /// <summary>
        /// Records a finished, soft-deleted Postponed copy with the same data, locks, hash and
        /// claim, then returns the original to NotStarted and unclaimed so Get and TryClaim can
        /// pick it again. Add reuses the existing lock rows because their values already exist. The
        /// context is saved here.
        /// </summary>
        public void PostponeAction(int jobId)
        {
            var action = GetByID(jobId);
            var postponedAction = Add(action.TenantId, action.ActionType, action.Locks.Select(l => l.Value).ToArray(), action.Hash);
            postponedAction.Status = Entities.ActionStatus.Postponed;
            postponedAction.ActionData = action.ActionData;
            postponedAction.FinishTime = DateTime.UtcNow;
            postponedAction.IsDeleted = true;
            postponedAction.JobInstanceId = action.JobInstanceId;

            ChangeStatus(action, Entities.ActionStatus.NotStarted);
            action.JobInstanceId = null;
            context.SaveChanges();
        }

        public List<Action> GetByStatusAndActionTypes(Entities.ActionStatus status, List<Entities.ActionType> actionTypes)
        {
            // Contains on the list is translated into an SQL IN over the given types.
            return dbSet.Where(x => x.Status == status && actionTypes.Contains(x.ActionType)).ToList();
        }

        /// <summary>
        /// Removes, in batches, every action linked to the triggered action except exceptActionId.
        /// </summary>
        public void DeleteTAActionsExceptCurrent(int triggerActionId, int exceptActionId)
        {
            var sql = @"
delete top (@batchDeleteSize) A from Actions A
right join TriggeredActionActions TAA on A.Id = TAA.ActionId
where TAA.TriggeredActionId = @triggerActionId and A.Id <> @actionId";

            DeleteItemsRecursive(
                sql,
                new System.Data.SqlClient.SqlParameter[] {
                    new System.Data.SqlClient.SqlParameter("@batchDeleteSize", BatchDeleteItemsSize),
                    new System.Data.SqlClient.SqlParameter("@triggerActionId", triggerActionId),
                    new System.Data.SqlClient.SqlParameter("@actionId", exceptActionId)});
        }

        /// <summary>
        /// Same batched removal, keyed by the metadata inheritance link table.
        /// </summary>
        public void DeleteMIActionsExceptCurrent(int metadataInheritanceId, int exceptActionId)
        {
            var sql = @"
delete top (@batchDeleteSize) A from Actions A
right join MetadataInheritanceActions MIA on A.Id = MIA.ActionId
where MIA.MetadataInheritanceId = @metadataInheritanceId and A.Id <> @actionId";

            DeleteItemsRecursive(
                sql,
                new System.Data.SqlClient.SqlParameter[] {
                    new System.Data.SqlClient.SqlParameter("@batchDeleteSize", BatchDeleteItemsSize),
                    new System.Data.SqlClient.SqlParameter("@metadataInheritanceId", metadataInheritanceId),
                    new System.Data.SqlClient.SqlParameter("@actionId", exceptActionId)});
        }

        /// <summary>
        /// Same batched removal, keyed by the calculated expression link table.
        /// </summary>
        public void DeleteCEActionsExceptCurrent(int calculatedExpressionId, int exceptActionId)
        {
            var sql = @"
delete top (@batchDeleteSize) A from Actions A
right join CalculatedExpressionActions CEA on A.Id = CEA.ActionId
where CEA.CalculatedExpressionId = @calculatedExpressionId and A.Id <> @actionId";

            DeleteItemsRecursive(
               sql,
               new System.Data.SqlClient.SqlParameter[] {
                    new System.Data.SqlClient.SqlParameter("@batchDeleteSize", BatchDeleteItemsSize),
                    new System.Data.SqlClient.SqlParameter("@calculatedExpressionId ", calculatedExpressionId),
                    new System.Data.SqlClient.SqlParameter("@actionId", exceptActionId)});
        }

        /// <summary>
        /// Same batched removal, keyed by the aggregation link table.
        /// </summary>
        public void DeleteAggActionsExceptCurrent(int aggregationId, int exceptActionId)
        {
            var sql = @"
delete top (@batchDeleteSize) A from Actions A
right join AggregationActions AA on A.Id = AA.ActionId
where AA.AggregationId = @aggregationId and A.Id <> @actionId";

            DeleteItemsRecursive(
               sql,
               new System.Data.SqlClient.SqlParameter[] {
                    new System.Data.SqlClient.SqlParameter("@batchDeleteSize", BatchDeleteItemsSize),
                    new System.Data.SqlClient.SqlParameter("@aggregationId ", aggregationId),
                    new System.Data.SqlClient.SqlParameter("@actionId", exceptActionId)});
        }
    }
}
