/*
 * Stores and prunes scheduled-action history rows in SAHistoryLogs. Inserts and updates go through
 * the base repository. Moving logs to a new action id runs raw SQL on the shared context, and so
 * do both pruning methods. Pruning hands a parameterized DELETE TOP statement, sized by
 * BatchDeleteItemsSize, to the inherited DeleteItemsRecursive after raising the command timeout.
 * Per-action attempt numbers decide which logs are moved and which survive.
 */
using zenririx.SPNotifications.DataAccess.Entities.History;
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;

namespace zenririx.SPNotifications.DataAccess.Repositories.TriggeringActions.History
{
    public class SAHistoryLogsRepository : GenericRepository<SAHistoryLog>
    {
        private const int DeleteLogs_Timeout_InSeconds = 300;

        /// <summary>
        /// Caps how many of the latest attempt numbers UpdateScheduledActionId moves to the new id.
        /// </summary>
        private const int CountLogsToCopy = 100;

        public SAHistoryLogsRepository(NotificationsContext context) : base(context)
        {
        }

        protected override int BatchDeleteItemsSize
        {
            get
            {
                int batchSize;
                // The app setting is read on every access, and a missing or non-numeric value
                // falls back to the base size. The result becomes @batchDeleteSize in every delete
                // below.
                if (!Int32.TryParse(ConfigurationManager.AppSettings["sql:LogsBatchDeleteSize"], out batchSize))
                {
                    batchSize = base.BatchDeleteItemsSize;
                }
                return batchSize;
            }
        }

        public void Add(SAHistoryLog log)
        {
            Insert(log);
        }

        public override void Update(SAHistoryLog log)
        {
            base.Update(log);

            // ScheduledActionId is flagged unmodified after the base update, so saving through
            // this path does not rewrite the link to the owning action.
            context.Entry(log).Property(x => x.ScheduledActionId).IsModified = false;
        }

        public int GetLastAttemptNumber(Guid scheduledActionId)
        {
            // DefaultIfEmpty(0) makes an action with no logs return 0 rather than fail on Max over
            // an empty set.
            return dbSet.Where(h => h.ScheduledActionId == scheduledActionId).Select(h => h.AttemptNumber).DefaultIfEmpty(0).Max();
        }

        public IQueryable<SAHistoryLog> GetByScheduledActionId(Guid scheduledActionId)
        {
            return dbSet.Where(h => h.ScheduledActionId == scheduledActionId);
        }

        public void UpdateScheduledActionId(Guid oldActionId, Guid newActionId)
        {
            var attemptNuber = GetLastAttemptNumber(oldActionId);
            // A result of 0 means the action has no logs, so nothing is updated.
            if (0 < attemptNuber)
            {
                // For example, a last attempt of 250 gives a threshold of 150, so attempts 151 to
                // 250 move and older ones stay under the old id.
                if (CountLogsToCopy < attemptNuber)
                {
                    context.Database.ExecuteSqlCommand(
                    "UPDATE SAHistoryLogs SET ScheduledActionId = @newActionId where ScheduledActionId = @oldActionId and AttemptNumber > @attemptNumber",
                    new SqlParameter("@oldActionId", oldActionId),
                    new SqlParameter("@newActionId", newActionId),
                    new SqlParameter("@attemptNumber", attemptNuber - CountLogsToCopy));
                }
                else
                {
                    // When there are 100 or fewer attempts, every log of the old action moves.
                    context.Database.ExecuteSqlCommand(
                    "UPDATE SAHistoryLogs SET ScheduledActionId = @newActionId where ScheduledActionId = @oldActionId",
                    new SqlParameter("@oldActionId", oldActionId),
                    new SqlParameter("@newActionId", newActionId));
                }
            }
        }

        public int RemoveOlderThanAndLeaveRecent(DateTime date, int leaveAttemptsNumber)
        {
            int removed = 0;
            // The subquery finds each action's attempt number equal to its maximum minus the leave
            // count. Rows at or below that number that started before the date are deleted. With a
            // maximum of 10 and a leave count of 3, attempts 8 to 10 survive. An action with no
            // row at exactly the cutoff number gets no match and keeps all its logs.
            if (0 < leaveAttemptsNumber)
            {
                removed = DeleteLogsRecursive(@"
                    DELETE TOP (@batchDeleteSize) SAHist
                    FROM SAHistoryLogs AS SAHist INNER JOIN(SELECT DISTINCT ScheduledActionId AS SA, AttemptNumber AS AttemptMaxToDelete
                    FROM SAHistoryLogs
                    WHERE AttemptNumber = (SELECT MAX(AttemptNumber) FROM SAHistoryLogs i WHERE i.ScheduledActionId = SAHistoryLogs.ScheduledActionId) - @leaveAttemptsNumber) AS HistoryRemove ON ScheduledActionId = SA
                    WHERE StartTime < @dateTime AND AttemptNumber <= AttemptMaxToDelete
                    ", new SqlParameter("@batchDeleteSize", BatchDeleteItemsSize), new SqlParameter("@dateTime", date), new SqlParameter("@leaveAttemptsNumber", leaveAttemptsNumber));
            }
            else
            {
                // A zero or negative leave count deletes every log started before the date,
                // whatever its attempt number.
                removed = DeleteLogsRecursive("delete top (@batchDeleteSize) from SAHistoryLogs where StartTime < @dateTime", new SqlParameter("@batchDeleteSize", BatchDeleteItemsSize), new SqlParameter("@dateTime", date));
            }
            return removed;
        }

        public int RemoveLogsFromRemovedConfiguration()
        {
            return DeleteLogsRecursive(@"
delete top (@batchDeleteSize) HL 
from SAHistoryLogs HL, ScheduledActions SA 
where HL.ScheduledActionId = SA.Id and SA.IsDeleted = 1", new SqlParameter("@batchDeleteSize", BatchDeleteItemsSize));
        }

        protected int DeleteLogsRecursive(string sql_delete, params SqlParameter[] parameters)
        {
            // The 300-second timeout is set on the shared context's Database, so it stays in
            // effect for later commands on this context.
            context.Database.CommandTimeout = DeleteLogs_Timeout_InSeconds;
            return DeleteItemsRecursive(sql_delete,parameters);
        }
    }
}
