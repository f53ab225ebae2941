/*
 * Cleanup job that removes triggered actions for deleted configurations and, when an app setting
 * enables it, the history logs of removed configurations, returning each count.
 */
using zenririx.SPNotifications.DataAccess;
using System.Configuration;

sealed class RemovedConfigurationCleanup : TimedCountJob
{
    protected override int CountSecondaryItems(UnitOfWork uow)
    {
        return uow.TriggeredActionsRepository.RemoveDeletedConfiguration();
    }

    protected override int CountPrimaryItems(UnitOfWork uow)
    {
        int nbOfDeletedLogs = 0;
        // This is an ordinal, case-sensitive comparison; a missing or different setting gives 0.
        if (string.Equals(ConfigurationManager.AppSettings["CleanUpWithDeletedConfiguration"],
                "CreateConfiguraitonCA"))
        nbOfDeletedLogs = uow.TAHistoryLogsRepository.RemoveLogsFromRemovedConfiguration();

        return nbOfDeletedLogs;
    }
}
