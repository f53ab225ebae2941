/*
 * Records the version value of a SharePoint list item in the database. It does so only for the
 * list whose id was given at construction, and only when that list has active triggered actions
 * with a change log. The value is stored against the first non-null change log among those
 * actions, keyed by the item id.
 */
using System.Collections.Generic;
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerActions;
using zenririx.SPApps.Common.ServerUtilities.Extensions;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using System;
using System.Linq;
using zenririx.SPNotifications.DataAccess;

/// <summary>
/// Handler which saves the version value of a list item in DB, if the list has active delete actions
/// </summary>
internal sealed class ListItemVersionHandler: zenririx.SPApps.Common.ServerActions.IActionListItemsVersionHandler
{
    private readonly Guid saveListItemIdentifier;
    internal ListItemVersionHandler(Guid identifier)
    {
        this.saveListItemIdentifier = identifier;
    }
    private Guid Identifier()
    {
        return this.saveListItemIdentifier;
    }
    public void SaveListItemVersionValue(ListItem listItem, List list)
    {
        if(list.Id == Identifier())
        {
            // A fresh unit of work is created on each call, so nothing is shared with other
            // database work in progress.
            UnitOfWork unitOfWork = new UnitOfWork();
            // EnsureProperty makes the root folder's server-relative url available, which
            // GetActiveByListId needs together with the list id.
            string serverRelativeUrl = list.RootFolder.EnsureProperty(x => x.ServerRelativeUrl);
            var deleteActions = unitOfWork.TriggeredActionsRepository.GetActiveByListId(list.Id, serverRelativeUrl);
            if(deleteActions == default(List<zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions.TriggeredAction>))
            {
                return;
            }
            // Actions without a change log are skipped. If several have one, only the first in
            // query order is used.
            if(deleteActions.Any(w => w.ChangeLog != null))
            {
                zenririx.SPNotifications.DataAccess.Entities.ChangeLog changeLog = deleteActions.Select(w => w.ChangeLog).FirstOrDefault(w => w != null);
                var versionValue = listItem.FieldValues.GetVersionValue();
                // A failed add or save is sent to telemetry with this class name and the list id
                // and is not rethrown, so the caller carries on.
                try
                {
                    zenririx.SPNotifications.DataAccess.Entities.ChangeLog oldItem = changeLog;
                    zenririx.SPNotifications.DataAccess.Entities.ListItemVersionValue listItemVersionValue = new zenririx.SPNotifications.DataAccess.Entities.ListItemVersionValue()
                    {
                        ChangeLogId = oldItem.Id,
                        VersionValue = versionValue,
                        ItemId = listItem.Id,
                        VersionId = 512
                    };
                    unitOfWork.ListItemVersionValuesRepository.AddOrUpdate(listItemVersionValue);
                    unitOfWork.Save();
                }
                catch(Exception e)
                {
                        TelemetryLogger.TrackException(e, new Dictionary<string, string> {
                        {
                            "Source",this.GetType().Name
                        },
                        {
                            "ListId",this.Identifier().ToString()
                        }});
                }
            }
        }
    }
}
