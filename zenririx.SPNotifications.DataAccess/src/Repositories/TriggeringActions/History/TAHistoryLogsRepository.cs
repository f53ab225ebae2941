/*
 * Stores and prunes triggered-action history rows in TAHistoryLogs, keyed by an int action id.
 * Inserts and updates pass through the base repository. Re-pointing logs to another action and
 * pruning run raw SQL on the shared context. Each pruning method gives a parameterized DELETE TOP
 * statement, sized by BatchDeleteItemsSize, to the inherited DeleteItemsRecursive once the command
 * timeout is raised. The per-action attempt numbers decide which logs move and which are kept.
 */
using zenririx.SPNotifications.DataAccess.Entities.History;
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;

namespace zenririx.SPNotifications.DataAccess.Repositories.TriggeringActions.History
{
    public class TAHistoryLogsRepository : GenericRepository<TAHistoryLog>
    {
        private const int DeleteLogs_Timeout_InSeconds = 300;

        /// <summary>
        /// Limits UpdateTriggeredActionId to moving the most recent 100 attempt numbers.
        /// </summary>
        private const int CountLogsToCopy = 100;

        public TAHistoryLogsRepository(NotificationsContext context) : base(context)
        {
        }

        protected override int BatchDeleteItemsSize
        {
            get
            {
                int batchSize;
                // The app setting is parsed on each read, and a missing or non-numeric value uses
                // the base size instead. It is bound as @batchDeleteSize in every delete
                // statement.
                if (!Int32.TryParse(ConfigurationManager.AppSettings["sql:LogsBatchDeleteSize"], out batchSize))
                {
                    batchSize = base.BatchDeleteItemsSize;
                }
                return batchSize;
            }
        }

        public void Add(TAHistoryLog log)
        {
            Insert(log);
        }

        public override void Update(TAHistoryLog log)
        {
            base.Update(log);

            // Marking TriggeredActionId unmodified after the base update keeps saves through this
            // path from rewriting the owning-action link.
            context.Entry(log).Property(x => x.TriggeredActionId).IsModified = false;
        }

        public int GetLastAttemptNumber(int triggeredActionId)
        {
            // With no logs for the action, DefaultIfEmpty(0) makes Max return 0 instead of failing
            // on an empty sequence.
            return dbSet.Where(h => h.TriggeredActionId == triggeredActionId).Select(h => h.AttemptNumber).DefaultIfEmpty(0).Max();
        }

        public IQueryable<TAHistoryLog> GetByTriggeredActionId(int triggeredActionId)
        {
            return dbSet.Where(h => h.TriggeredActionId == triggeredActionId);
        }

        public void UpdateTriggeredActionId(int oldActionId, int newActionId)
        {
            var attemptNuber = GetLastAttemptNumber(oldActionId);
            // A value of 0 means there are no logs to move.
            if (0 < attemptNuber)
            {
                // For example, a last attempt of 130 gives a threshold of 30, so attempts 31 to
                // 130 move to the new id and attempts 1 to 30 stay behind.
                if (CountLogsToCopy < attemptNuber)
                {
                    context.Database.ExecuteSqlCommand(
                    "UPDATE TAHistoryLogs SET TriggeredActionId = @newActionId where TriggeredActionId = @oldActionId and AttemptNumber > @attemptNumber",
                    new SqlParameter("@oldActionId", oldActionId),
                    new SqlParameter("@newActionId", newActionId),
                    new SqlParameter("@attemptNumber", attemptNuber - CountLogsToCopy));
                }
                else
                {
                    // At 100 attempts or fewer, every log of the old action is re-pointed.
                    context.Database.ExecuteSqlCommand(
                    "UPDATE TAHistoryLogs SET TriggeredActionId = @newActionId where TriggeredActionId = @oldActionId",
                    new SqlParameter("@oldActionId", oldActionId),
                    new SqlParameter("@newActionId", newActionId));
                }
            }
        }

        public int RemoveOlderThanAndLeaveRecent(DateTime date, int leaveAttemptsNumber)
        {
            int removed = 0;
            // For each action, the subquery takes the attempt number equal to the maximum minus
            // the leave count. Logs at or below it that started before the date are deleted. A
            // maximum of 5 with a leave count of 2 gives a cutoff of 3, so attempts 4 and 5 are
            // kept. An action lacking a row at exactly the cutoff has no join match and loses
            // nothing.
            if (0 < leaveAttemptsNumber)
            {
                removed = DeleteLogsRecursive(@"
                    DELETE TOP (@batchDeleteSize) TAHist
                    FROM TAHistoryLogs AS TAHist INNER JOIN(SELECT DISTINCT TriggeredActionId AS TA, AttemptNumber AS AttemptMaxToDelete
                    FROM TAHistoryLogs
                    WHERE
                        AttemptNumber = (SELECT MAX(AttemptNumber) FROM TAHistoryLogs i WHERE i.TriggeredActionId = TAHistoryLogs.TriggeredActionId) - @leaveAttemptsNumber) AS HistoryRemove ON TriggeredActionId = TA
                    WHERE StartTime < @dateTime AND AttemptNumber <= AttemptMaxToDelete
                    ", new SqlParameter("@batchDeleteSize", BatchDeleteItemsSize), new SqlParameter("@dateTime", date), new SqlParameter("@leaveAttemptsNumber", leaveAttemptsNumber));
            }
            else
            {
                // A leave count of zero or less removes all logs started before the date, without
                // regard to attempts.
                removed = DeleteLogsRecursive("delete top (@batchDeleteSize) from TAHistoryLogs where StartTime < @dateTime", new SqlParameter("@batchDeleteSize", BatchDeleteItemsSize), new SqlParameter("@dateTime", date));
            }
            return removed;
        }

        public int RemoveLogsFromRemovedConfiguration()
        {
            return DeleteLogsRecursive(@"
delete top (@batchDeleteSize) HL 
from TAHistoryLogs HL, TriggeredActions TA 
where HL.TriggeredActionId = TA.Id and TA.IsDeleted = 1", new SqlParameter("@batchDeleteSize", BatchDeleteItemsSize));
        }

        protected int DeleteLogsRecursive(string sql_delete, params SqlParameter[] parameters)
        {
            // The timeout is set on the shared context's Database rather than per command, so it
            // also applies to later commands through this context.
            context.Database.CommandTimeout = DeleteLogs_Timeout_InSeconds;
            return DeleteItemsRecursive(sql_delete,parameters);
        }
    }
}
