/*
 * Removes data left behind by deleted configurations and returns the removed counts to the
 * TimedCountJob base.
 */
using System.Configuration;
using zenririx.SPNotifications.DataAccess;

internal sealed class ConfigurationCleanupTask : TimedCountJob
{
    protected override int CountSecondaryItems(UnitOfWork unitOfWork)
    {
        return unitOfWork.ScheduledActionsRepository.RemoveDeletedConfiguration();
    }

    protected override int CountPrimaryItems(UnitOfWork unitOfWork)
    {
        int removedCount = 0;
        // History logs are removed only when the app setting matches exactly; string.Equals
        // compares ordinally and case-sensitively, and otherwise the count stays 0.
        if (string.Equals(ConfigurationManager.AppSettings[StringTable.Get(-405387523)], StringTable.Get(-405387624)))
        {
            removedCount = unitOfWork.SAHistoryLogsRepository.RemoveLogsFromRemovedConfiguration();
        }
        return removedCount;
    }
}
