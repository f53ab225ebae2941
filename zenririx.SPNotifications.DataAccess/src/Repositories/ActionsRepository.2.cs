/*
 * Keeps the queue of pending actions and their locks for each tenant in Entity Framework, adding
 * some work with raw SQL. Add creates an action and attaches lock rows that are reused by value.
 * Get picks the next batch to run, favouring tenants with less recently finished work. The Mark,
 * MakeCompleted and SoftDelete methods only change tracked entities, so the caller must save
 * afterwards. The Delete and Cleanup methods remove rows in batches of BatchDeleteItemsSize. Get
 * and GetSoftDeletedActions turn the "IsDeleted" dynamic filter off and then back on, so
 * soft-deleted rows are visible only between those two calls.
 */
using EntityFramework.DynamicFilters;
using zenririx.SPNotifications.DataAccess.Entities;
using System.Collections.Generic;
using System.Data.SqlClient;
using System;
using System.Linq;
using System.Data.Entity;
using Action = zenririx.SPNotifications.DataAccess.Entities.Action;

namespace zenririx.SPNotifications.DataAccess.Repositories
{
    public class ActionsRepository : GenericRepository<Action>
    {
        /// <summary>
        /// Name of the dynamic filter that Get and GetSoftDeletedActions switch off and on.
        /// </summary>
        private const string IsDeleted = "IsDeleted";

        public ActionsRepository(NotificationsContext context) : base(context)
        {

        }

        public Action Add(Guid tenantId, ActionType actionType, string[] lockValues, string hash)
        {
            Action addedAction = new Action
            {
                ActionType = actionType,
                Status = ActionStatus.NotStarted,
                Hash = hash,
                TenantId = tenantId,
                CreatedTime = DateTime.UtcNow
            };

            // The action is only queued for insert here; its Locks collection is filled afterwards
            // and saved with it when the caller saves.
            Insert(addedAction);

            foreach (var lockValue in lockValues)
            {
                // The SQL inserts the value only if no Locks row already has it, and HOLDLOCK
                // keeps that range locked so two concurrent calls can't both insert the same
                // value. The SELECT then returns the existing or new row, so actions with equal
                // lock values share one Lock. A null value is sent as DBNull.
                var addedLock = context.Lock.SqlQuery(@"INSERT INTO [Locks](Value) SELECT l.Value FROM (select @lockValue as Value) l LEFT JOIN Locks locks WITH (HOLDLOCK) ON l.Value = locks.Value Where locks.Value IS NULL select * from [Locks] where [Value] = @lockValue",
                                                      new SqlParameter("@lockValue", (object)lockValue ?? DBNull.Value))
                                        .First();

                addedAction.Locks.Add(addedLock);
            }

            return addedAction;
        }

        public bool HasNotStartedActions(string hash)
        {
            // Runs through the context, so any filters enabled on it also apply.
            return dbSet.Where(x => x.Hash == hash && x.Status == ActionStatus.NotStarted).Any();
        }

        public List<Action> Get(int count, int priorityTimeIntervalInMinutes, int jobsPerTenant)
        {
            // Switched off so the priority count below can see soft-deleted, finished actions.
            context.DisableFilter(IsDeleted);

            DateTime timeToCheck = DateTime.UtcNow.AddMinutes(-priorityTimeIntervalInMinutes);

            // Priority is the number of a tenant's soft-deleted actions that finished at or after
            // timeToCheck, and tenants with lower counts go first. Within a tenant, only live
            // actions are candidates: not Completed, not Postponed and with fewer than 10
            // failures. Each hash keeps one of them, preferring InProgress. InProgress ones come
            // first, then lower ActionType, and at most jobsPerTenant are kept. Example: with
            // count=3 and jobsPerTenant=2, if tenant A finished 5 recently and tenant B 0, B
            // supplies up to 2 actions before any of A's.
            var queryResult = dbSet
                .GroupBy(action => action.TenantId)
                .Select(groupItem => new
                {
                    groupItem = groupItem,
                    priority = groupItem.Count(y => y.IsDeleted && y.FinishTime != null && y.FinishTime >= timeToCheck)
                })
                .SelectMany(gr => gr.groupItem
                                    .Where(item => !item.IsDeleted &&
                                                   item.Status != ActionStatus.Completed &&
                                                   item.Status != ActionStatus.Postponed &&
                                                   item.FailureCount < 10)
                                    .GroupBy(x => x.Hash)
                                    .SelectMany(x => x.OrderByDescending(y => y.Status == ActionStatus.InProgress).Take(1))
                                    .OrderByDescending(y => y.Status == ActionStatus.InProgress)
                                    .ThenBy(y => y.ActionType)
                                    .Take(jobsPerTenant)
                                    .Select(groupItem => new
                                    {
                                        groupItem = groupItem,
                                        priority = gr.priority
                                    }))
                .OrderBy(items => items.priority)
                .Select(items => items.groupItem)
                .Take(count).Include(x => x.Locks)
                .ToList();

            context.EnableFilter(IsDeleted);

            return queryResult;
        }

        public Action GetOverdueActionExecution(int lateExecutionTimeIntervalInMinutes)
        {
            DateTime timeToCheck = DateTime.UtcNow.AddMinutes(-lateExecutionTimeIntervalInMinutes);
            // Loads every non-deleted action into memory, then returns the oldest one created at
            // or before the cutoff that has not reached a FailureCount of exactly 10. With an
            // interval of 30 and a current time of 12:00, the cutoff is 11:30.
            return dbSet.Where(x => !x.IsDeleted).ToList()
                .Where(x => x.FailureCount != 10 && x.CreatedTime <= timeToCheck)
                .OrderBy(x => x.CreatedTime)
                .FirstOrDefault();
        }

        public Action GetFailedNeedToDeleteAction()
        {
            // The delete, soft-delete and disable types for aggregations, metadata, calculated
            // expressions and triggered actions.
            ActionType[] deleteActionsTypes = {
                ActionType.DeleteAggregation,
                ActionType.DeleteMetadata,
                ActionType.DeleteCalculatedExpression,
                ActionType.DeleteTriggeredAction,
                ActionType.SoftDeleteAggregation,
                ActionType.SoftDeleteMetadata,
                ActionType.SoftDeleteCalculatedExpression,
                ActionType.SoftDeleteTriggeredAction,
                ActionType.DisableAggregation,
                ActionType.DisableMetadata,
                ActionType.DisableCalculatedExpression,
                ActionType.DisableTriggeredAction
            };

            // Returns the first non-deleted action that has exactly 10 failures and one of the
            // types above, or null if there is none.
            return dbSet.Where(x => !x.IsDeleted).ToList()
                .Where(x => x.FailureCount == 10 && deleteActionsTypes.Contains<ActionType>(x.ActionType))
                .FirstOrDefault();
        }

        public void MarkInProgress(Action job)
        {
            ChangeStatus(job, ActionStatus.InProgress);
        }

        public void MarkAsFailed(int jobId)
        {
            // An unknown id does nothing. Otherwise the failure count goes up by one, and the
            // change stays pending until the caller saves.
            var action = GetByID(jobId);
            if (action != null)
            {
                action.FailureCount += 1;
                ChangeStatus(action, ActionStatus.Failed);
            }
        }

        private void ChangeStatus(Action job, ActionStatus status)
        {
           job.Status = status;
        }

        public int CleanupIsDeletedActions(DateTime maxFinishTime)
        {
            // Removes soft-deleted rows that have no finish time or finished before maxFinishTime,
            // in batches of BatchDeleteItemsSize, and returns the result of DeleteItemsRecursive.
            return DeleteItemsRecursive("delete top (@batchDeleteSize) from Actions where IsDeleted = 1 and( FinishTime is null or FinishTime < @dateTime)", new SqlParameter("@batchDeleteSize", BatchDeleteItemsSize), new SqlParameter("@dateTime", maxFinishTime));
        }

        public void DeleteAllActionsByHashExcept(Action action)
        {
            // Removes every action that shares this action's hash, except the action itself.
            DeleteItemsRecursive("delete top (@batchDeleteSize) from Actions where Hash = @hash and Id <> @actionId",
                                 new SqlParameter("@batchDeleteSize", BatchDeleteItemsSize),
                                 new SqlParameter("@hash", action.Hash),
                                 new SqlParameter("@actionId", action.Id));
        }

        public void SoftDelete(Action action)
        {
            action.IsDeleted = true;
        }

        public Action GetActionForExecution(int id)
        {
            return dbSet.Where(x => x.Id == id).Include(x=>x.Locks).FirstOrDefault();
        }

        public List<Lock> GetLocksByActionId(int id)
        {
            // Returns null when no action has this id.
            var action = dbSet.Include(x => x.Locks).FirstOrDefault(x => x.Id == id);
            return action?.Locks.ToList();
        }

        public List<Action> GetSoftDeletedActions()
        {
            context.DisableFilter(IsDeleted);
            // The filter is off only for this query, so soft-deleted rows are returned.
            var actions = dbSet.Where(x => x.IsDeleted).ToList();
            context.EnableFilter(IsDeleted);
            return actions;
        }

        public void MakeCompleted(Action action)
        {
            // Completed actions are also soft-deleted with a finish time. That makes them count
            // toward their tenant's priority in Get, and CleanupIsDeletedActions can later remove
            // them.
            ChangeStatus(action, ActionStatus.Completed);
            action.FinishTime = DateTime.UtcNow;
            SoftDelete(action);
        }

        public void PostponeAction(int jobId)
        {
            var action = GetByID(jobId);
            // Add runs the lock SQL at once, so the copy reuses the original's lock rows by value.
            var actionCopy = Add(action.TenantId, action.ActionType, action.Locks.Select(l => l.Value).ToArray(), action.Hash);
            // The copy is a Postponed, soft-deleted record with a finish time, so it counts
            // against the tenant in Get's priority. The original goes back to NotStarted and can
            // run again.
            actionCopy.Status = ActionStatus.Postponed;
            actionCopy.ActionData = action.ActionData;
            actionCopy.FinishTime = DateTime.UtcNow;
            actionCopy.IsDeleted = true;

            ChangeStatus(action, ActionStatus.NotStarted);
            // Unlike the other status changes, this method saves its own changes.
            context.SaveChanges();
        }

        public List<Action> GetByStatusAndActionTypes(ActionStatus status, List<ActionType> actionTypes)
        {
            // Runs through the context, so any filters enabled on it also apply.
            return dbSet.Where(x => x.Status == status && actionTypes.Contains(x.ActionType)).ToList();
        }

        public void DeleteTAActionsExceptCurrent(int triggerActionId, int exceptActionId)
        {
            // Deletes, in batches, the actions linked to the given triggered action through
            // TriggeredActionActions, except exceptActionId. The three methods below follow the
            // same pattern with their own join tables.
            string sqlQuery = @"
delete top (@batchDeleteSize) A from Actions A
right join TriggeredActionActions TAA on A.Id = TAA.ActionId
where TAA.TriggeredActionId = @triggerActionId and A.Id <> @actionId";

            DeleteItemsRecursive(sqlQuery,
                                 new SqlParameter("@batchDeleteSize", BatchDeleteItemsSize),
                                 new SqlParameter("@triggerActionId", triggerActionId),
                                 new SqlParameter("@actionId", exceptActionId));
        }

        public void DeleteMIActionsExceptCurrent(int metadataInheritanceId, int exceptActionId)
        {
            // Uses MetadataInheritanceActions to find the actions of the given metadata
            // inheritance.
            string sqlQuery = @"
delete top (@batchDeleteSize) A from Actions A
right join MetadataInheritanceActions MIA on A.Id = MIA.ActionId
where MIA.MetadataInheritanceId = @metadataInheritanceId and A.Id <> @actionId";

            DeleteItemsRecursive(sqlQuery,
                                 new SqlParameter("@batchDeleteSize", BatchDeleteItemsSize),
                                 new SqlParameter("@metadataInheritanceId", metadataInheritanceId),
                                 new SqlParameter("@actionId", exceptActionId));
        }

        public void DeleteCEActionsExceptCurrent(int calculatedExpressionId, int exceptActionId)
        {
            // Uses CalculatedExpressionActions to find the actions of the given calculated
            // expression.
            string sqlQuery = @"
delete top (@batchDeleteSize) A from Actions A
right join CalculatedExpressionActions CEA on A.Id = CEA.ActionId
where CEA.CalculatedExpressionId = @calculatedExpressionId and A.Id <> @actionId";

            DeleteItemsRecursive(sqlQuery,
                                 new SqlParameter("@batchDeleteSize", BatchDeleteItemsSize),
                                 new SqlParameter("@calculatedExpressionId ", calculatedExpressionId),
                                 new SqlParameter("@actionId", exceptActionId));
        }

        public void DeleteAggActionsExceptCurrent(int aggregationId, int exceptActionId)
        {
            // Uses AggregationActions to find the actions of the given aggregation.
            string sqlQuery = @"
delete top (@batchDeleteSize) A from Actions A
right join AggregationActions AA on A.Id = AA.ActionId
where AA.AggregationId = @aggregationId and A.Id <> @actionId";

            DeleteItemsRecursive(sqlQuery,
                                 new SqlParameter("@batchDeleteSize", BatchDeleteItemsSize),
                                 new SqlParameter("@aggregationId ", aggregationId),
                                 new SqlParameter("@actionId", exceptActionId));
        }
    }
}
