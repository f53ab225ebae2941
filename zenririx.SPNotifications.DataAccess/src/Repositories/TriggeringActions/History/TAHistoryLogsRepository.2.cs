/*
 * Stores and prunes the history log rows of triggered actions: it adds entries, reads them by
 * triggered action, finds the highest attempt number, moves recent attempts to another action id
 * and deletes old rows with raw SQL. Every delete goes through DeleteLogsRecursive. That method
 * raises the context's command timeout and passes a TOP-limited statement to the base class's
 * DeleteItemsRecursive. The batch size for those statements comes from app settings.
 * GetLastAttemptNumber feeds UpdateTriggeredActionId, which uses it to decide how many attempts to
 * move.
 */
using zenririx.SPNotifications.DataAccess.Entities.History;
using System;
using System.Linq;
using System.Configuration;

namespace zenririx.SPNotifications.DataAccess.Repositories.TriggeringActions.History
{
    public class TAHistoryLogsRepository : GenericRepository<TAHistoryLog>
    {
        /// <summary>
        /// Command timeout applied to the shared context before the deletes; it is not reset
        /// afterwards, so later commands on the same context keep it.
        /// </summary>
        private const int DeleteLogs_Timeout_InSeconds = 300;

        public TAHistoryLogsRepository(NotificationsContext context) : base(context) { }

        protected override int BatchDeleteItemsSize
        {
            get
            {
                var sizeString = ConfigurationManager.AppSettings["sql:LogsBatchDeleteSize"];
                // A missing or non-integer setting falls back to the base class size; any integer
                // that parses, including zero or a negative, is returned unchanged.
                if(!int.TryParse(sizeString, out var size))
                {
                    size = base.BatchDeleteItemsSize;
                }

                return size;
            }
        }

        public void Add(TAHistoryLog log)
        {
            Insert(log);
        }
        public int GetLastAttemptNumber(int triggeredActionId)
        {
            // DefaultIfEmpty(0) makes Max return 0 instead of throwing when the action has no
            // logs, so 0 means no history.
            return dbSet.Where(h => h.TriggeredActionId == triggeredActionId).Select(h => h.AttemptNumber).DefaultIfEmpty(0).Max();
        }

        /// <summary>
        /// The largest number of recent attempt numbers that UpdateTriggeredActionId moves to the
        /// new id.
        /// </summary>
        private const int CountLogsToCopy = 100;
        public IQueryable<TAHistoryLog> GetByTriggeredActionId(int triggeredActionId)
        {
            return dbSet.Where(h => h.TriggeredActionId == triggeredActionId);
            
        }
        public void UpdateTriggeredActionId(int oldActionId, int newActionId)
        {
            int lastAttemptNumber = GetLastAttemptNumber(oldActionId);

            if (lastAttemptNumber > 0)
            {
                // With a last attempt of 250, only rows with AttemptNumber above 150 (151 to 250)
                // move, and older rows stay on the old id; at 100 or below, every row moves.
                if (lastAttemptNumber > CountLogsToCopy)
                {
                    context.Database.ExecuteSqlCommand("UPDATE TAHistoryLogs SET TriggeredActionId = @newActionId where TriggeredActionId = @oldActionId and AttemptNumber > @attemptNumber",
                        new System.Data.SqlClient.SqlParameter("@oldActionId", oldActionId),
                        new System.Data.SqlClient.SqlParameter("@newActionId", newActionId),
                        new System.Data.SqlClient.SqlParameter("@attemptNumber", lastAttemptNumber - CountLogsToCopy));
                }
                else
                {
                    context.Database.ExecuteSqlCommand("UPDATE TAHistoryLogs SET TriggeredActionId = @newActionId where TriggeredActionId = @oldActionId",
                        new System.Data.SqlClient.SqlParameter("@oldActionId", oldActionId),
                        new System.Data.SqlClient.SqlParameter("@newActionId", newActionId));
                }
            }
            
        }

        public int RemoveOlderThanAndLeaveRecent(DateTime date, int leaveAttemptsNumber)
        {
            int affectedRows = 0;
            // Per triggered action, the subquery needs a row whose AttemptNumber equals the
            // maximum minus leaveAttemptsNumber; rows before the date up to that attempt are
            // deleted. With max 10 and leave 3, attempts 1 to 7 go. If no row has exactly that
            // number, as with max 2 and leave 3, that action loses nothing.
            if (leaveAttemptsNumber > 0)
            {
                affectedRows = DeleteLogsRecursive(@"
                    DELETE TOP (@batchDeleteSize) TAHist
                    FROM TAHistoryLogs AS TAHist INNER JOIN(SELECT DISTINCT TriggeredActionId AS TA, AttemptNumber AS AttemptMaxToDelete
                    FROM TAHistoryLogs
                    WHERE
                        AttemptNumber = (SELECT MAX(AttemptNumber) FROM TAHistoryLogs i WHERE i.TriggeredActionId = TAHistoryLogs.TriggeredActionId) - @leaveAttemptsNumber) AS HistoryRemove ON TriggeredActionId = TA
                    WHERE StartTime < @dateTime AND AttemptNumber <= AttemptMaxToDelete
                    ",
                    new System.Data.SqlClient.SqlParameter("@batchDeleteSize", BatchDeleteItemsSize),
                    new System.Data.SqlClient.SqlParameter("@dateTime", date),
                    new System.Data.SqlClient.SqlParameter("@leaveAttemptsNumber", leaveAttemptsNumber));
            }
            else
            {
                // A zero or negative leaveAttemptsNumber keeps no attempts and removes every log
                // started before the date.
                affectedRows = DeleteLogsRecursive(
                    "delete top (@batchDeleteSize) from TAHistoryLogs where StartTime < @dateTime",
                    new System.Data.SqlClient.SqlParameter("@batchDeleteSize", BatchDeleteItemsSize),
                    new System.Data.SqlClient.SqlParameter("@dateTime", date));
            }

            return affectedRows;
        }

        public int RemoveLogsFromRemovedConfiguration()
        {
            // Targets logs whose triggered action is flagged IsDeleted = 1, at most one batch size
            // per statement.
            return DeleteLogsRecursive(@"
delete top (@batchDeleteSize) HL 
from TAHistoryLogs HL, TriggeredActions TA 
where HL.TriggeredActionId = TA.Id and TA.IsDeleted = 1",
                new System.Data.SqlClient.SqlParameter("@batchDeleteSize", BatchDeleteItemsSize)
            );
        }

        protected int DeleteLogsRecursive(string sql_delete, params System.Data.SqlClient.SqlParameter[] parameters)
        {
            context.Database.CommandTimeout = DeleteLogs_Timeout_InSeconds;
            return DeleteItemsRecursive(sql_delete, parameters);
        }
    }

}
