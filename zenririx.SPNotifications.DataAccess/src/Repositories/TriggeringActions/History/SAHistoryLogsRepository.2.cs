/*
 * Records, reads and prunes the history logs of scheduled actions. Attempt numbers are read as a
 * per-action maximum, and moving logs to a new action id uses that maximum to carry over only the
 * newest attempts. Every bulk delete goes through DeleteLogsRecursive, which first raises the
 * command timeout and then passes a batch size that can come from configuration.
 */
using System;
using System.Linq;
using zenririx.SPNotifications.DataAccess.Entities.History;
using System.Data.SqlClient;
using System.Configuration;

namespace zenririx.SPNotifications.DataAccess.Repositories.TriggeringActions.History
{
    public class SAHistoryLogsRepository : GenericRepository<SAHistoryLog>
    {
        /// <summary>
        /// Seconds set as the command timeout on the shared context before each bulk delete.
        /// </summary>
        private const int DeleteLogs_Timeout_InSeconds = 300;
        /// <summary>
        /// How many of the newest attempt numbers are moved to a new scheduled action id.
        /// </summary>
        private const int CountLogsToCopy = 100;

        public SAHistoryLogsRepository(NotificationsContext context) : base(context)
        { }

        protected override int BatchDeleteItemsSize
        {
            get
            {
                int batchDeleteSize;
                // The TryParse fails when the setting is missing or not numeric, so the base
                // repository's batch size is used instead.
                if(!int.TryParse(ConfigurationManager.AppSettings["sql:LogsBatchDeleteSize"], out batchDeleteSize))
                    batchDeleteSize = base.BatchDeleteItemsSize;
                return batchDeleteSize;
            }
        }
        public void Add(SAHistoryLog log)
        {
            Insert(log);
        }

        public int GetLastAttemptNumber(Guid scheduledActionId)
        {
            // DefaultIfEmpty(0) makes an action with no logs yield 0 rather than failing on an
            // empty Max.
            return dbSet
                .Where(h => h.ScheduledActionId == scheduledActionId)
                .Select(h => h.AttemptNumber)
                .DefaultIfEmpty(0)
                .Max();
        }

        public IQueryable<SAHistoryLog> GetByScheduledActionId(Guid scheduledActionId)
        {
            return dbSet.Where(h => h.ScheduledActionId == scheduledActionId);
        }

        public void UpdateScheduledActionId(Guid oldActionId, Guid newActionId)
        {
            int lastAttemptNumber = GetLastAttemptNumber(oldActionId);

            // A result of 0 means the old action has no logs, so nothing is moved.
            if(0 < lastAttemptNumber)
            {
                // When the last attempt is 250, only attempts 151 through 250 are moved, and older
                // logs stay under the old id. When it is 100 or less, every log is moved.
                if(CountLogsToCopy < lastAttemptNumber)
                {
                    context.Database.ExecuteSqlCommand("UPDATE SAHistoryLogs SET ScheduledActionId = @newActionId where ScheduledActionId = @oldActionId and AttemptNumber > @attemptNumber",
                                                        new SqlParameter("@oldActionId", oldActionId),
                                                        new SqlParameter("@newActionId", newActionId),
                                                        new SqlParameter("@attemptNumber", lastAttemptNumber - CountLogsToCopy)
                                                        );
                }
                else
                {
                    context.Database.ExecuteSqlCommand("UPDATE SAHistoryLogs SET ScheduledActionId = @newActionId where ScheduledActionId = @oldActionId",
                                                        new SqlParameter("@oldActionId", oldActionId),
                                                        new SqlParameter("@newActionId", newActionId)
                                                        );
                }
            }
        }

        public int RemoveOlderThanAndLeaveRecent(DateTime date, int leaveAttemptsNumber)
        {
            int deletedCount = 0;

            // Each action is joined to the log whose attempt equals its maximum minus
            // leaveAttemptsNumber, and its logs with attempts up to that number that started
            // before the date are deleted. With a maximum of 10 and a value of 3, that deletes
            // attempts 1 to 7. An action with no log at that exact attempt finds no join row and
            // keeps all its logs. A value of 0 or less deletes every log older than the date.
            if(0 < leaveAttemptsNumber)
                deletedCount = DeleteLogsRecursive(@"
                    DELETE TOP (@batchDeleteSize) SAHist
                    FROM SAHistoryLogs AS SAHist INNER JOIN(SELECT DISTINCT ScheduledActionId AS SA, AttemptNumber AS AttemptMaxToDelete
                    FROM SAHistoryLogs
                    WHERE AttemptNumber = (SELECT MAX(AttemptNumber) FROM SAHistoryLogs i WHERE i.ScheduledActionId = SAHistoryLogs.ScheduledActionId) - @leaveAttemptsNumber) AS HistoryRemove ON ScheduledActionId = SA
                    WHERE StartTime < @dateTime AND AttemptNumber <= AttemptMaxToDelete
                    ",
                    new SqlParameter("@batchDeleteSize", BatchDeleteItemsSize),
                    new SqlParameter("@dateTime", date),
                    new SqlParameter("@leaveAttemptsNumber", leaveAttemptsNumber));
            else
                deletedCount = DeleteLogsRecursive("delete top (@batchDeleteSize) from SAHistoryLogs where StartTime < @dateTime",
                    new SqlParameter("@batchDeleteSize", BatchDeleteItemsSize),
                    new SqlParameter("@dateTime", date));

            return deletedCount;
        }

        public int RemoveLogsFromRemovedConfiguration()
        {
            // Deletes the logs of scheduled actions whose IsDeleted flag is 1.
            return DeleteLogsRecursive(
@"
delete top (@batchDeleteSize) HL 
from SAHistoryLogs HL, ScheduledActions SA 
where HL.ScheduledActionId = SA.Id and SA.IsDeleted = 1",
                new SqlParameter("@batchDeleteSize", BatchDeleteItemsSize));
        }

        protected int DeleteLogsRecursive(string sql_delete, params SqlParameter[] parameters)
        {
            // The longer timeout is set on the context's Database, so it also applies to later
            // commands run on the same context.
            context.Database.CommandTimeout = DeleteLogs_Timeout_InSeconds;
            return DeleteItemsRecursive(sql_delete, parameters);
        }
	}
}
