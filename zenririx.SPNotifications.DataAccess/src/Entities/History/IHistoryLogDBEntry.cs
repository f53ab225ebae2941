/*
 * Common shape of history-log rows for generic history code. ConfigurationId is an object so that
 * each implementer can back it with its own int or Guid column.
 */
using zenririx.Common.ServiceData.Diagnostics;
using System;

namespace zenririx.SPNotifications.DataAccess.Entities.History
{
    public interface IHistoryLogDBEntry
    {
        Guid Id { get; set; }
        object ConfigurationId { get; set; }
        int AttemptNumber { get; set; }
        string ActionName { get; set; }
        DateTime StartTime { get; set; }
        DateTime? FinishTime { get; set; }
        int? ExecutionTime { get; set; }
        LogType LogType { get; set; }
        string DataJSON { get; set; }
    }
}
