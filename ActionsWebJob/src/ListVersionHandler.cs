/*
 * Records a version marker for a list item when the list matches the stored Guid. The list root
 * folder's server-relative URL is read, and the active triggered actions for that list id and path
 * are loaded. When any of them has ActiveVersion 1, the first such action's change log is used to
 * add or update a ListItemVersionValue for the item with VersionId 512 and an empty value, and the
 * change is saved. Any exception is sent to TelemetryLogger with the method name and the Guid, and
 * is not rethrown.
 */
using System;
using Microsoft.SharePoint.Client;
using System.Collections.Generic;
using System.Linq;
using zenririx.SPApps.Common.ServerActions;
using zenririx.SPApps.Common.ServerUtilities.Extensions;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;

internal sealed class ListVersionHandler : IActionListItemsVersionHandler
{
    private readonly Guid TenantId;

    internal ListVersionHandler(Guid tenantId)
    {
        TenantId = tenantId;
    }

    private Guid GetTenantId()
    {
        return TenantId;
    }

    #region IActionListItemsVersionHandler

    public void SaveListItemVersionValue(ListItem item, List list)
    {
        try
        {
            // The list's own id is compared with the stored Guid; for any other list the method
            // does nothing.
            var listLatestTriggeredActionVersion = list.Id;

            if (listLatestTriggeredActionVersion == GetTenantId())
            {
                var folder = list.RootFolder;
                var listRootFolderPath = folder.EnsureProperty(f => f.ServerRelativeUrl);

                // Each call opens and disposes its own unit of work, so the save at the end covers
                // only this one record.
                using (var unitOfWork = new UnitOfWork())
                {
                    var triggeredActions = unitOfWork.TriggeredActionsRepository
                        .GetActiveByListId(listLatestTriggeredActionVersion, listRootFolderPath);

                    if (triggeredActions != null)
                    {
                        if (triggeredActions.Any(triggeredAction => triggeredAction.ActiveVersion == 1))
                        {
                            // The change log is the one of the first triggered action whose
                            // ActiveVersion is 1. If it has none, the guard
                            // throws and the exception is caught below.
                            var firstChangeLogByActiveVersion = triggeredActions.First(triggeredAction => triggeredAction.ActiveVersion == 1).ChangeLog;
                            ArgumentGuardExtensions.ArgumentNotNull(firstChangeLogByActiveVersion, "change log");

                            var listItemVersionValue = new ListItemVersionValue
                            {
                                ChangeLogId = firstChangeLogByActiveVersion.Id,
                                VersionValue = string.Empty,
                                ItemId = item.Id,
                                VersionId = 512
                            };

                            // Passed as a one-element array, since the repository takes a
                            // collection.
                            unitOfWork.ListItemVersionValuesRepository.AddOrUpdate(new[] { listItemVersionValue });

                            unitOfWork.Save();
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            TelemetryLogger.TrackException(ex,
                new Dictionary<string, string>
                {
                    { "Method Name", "ActionListItemsVersionHandler.SaveListItemVersionValue" },
                    { "Source List", GetTenantId().ToString() }
                });
        }
    }

    #endregion
}
