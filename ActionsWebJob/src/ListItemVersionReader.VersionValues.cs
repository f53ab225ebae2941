/*
 * Turns each item of a fetched SharePoint list item collection into a ListItemVersionValue row
 * tied to the current change log. Each row takes the item's id, version label, version number and
 * moderation status from the item's field values.
 */
using System.Collections.Generic;
using zenririx.SPNotifications.Common.TriggeringActions;
using zenririx.SPNotifications.DataAccess.Entities;

internal sealed partial class ListItemVersionReader
{
    /// <summary>
    /// Items are produced lazily as the caller enumerates. GetChangeLog is called once per item,
    /// and each cast needs its field loaded with the matching type.
    /// </summary>
    internal IEnumerable<ListItemVersionValue> GetVersionValues(Microsoft.SharePoint.Client.ListItemCollection listItems)
    {
        foreach (var listItem in listItems)
        {
            var versionValue = new ListItemVersionValue
            {
                ChangeLogId = GetChangeLog().Id,
                VersionValue = (string)listItem.FieldValues[TriggerringActionsFieldConstants.FIELD_UIVersionLabel],
                VersionId = (int)listItem.FieldValues[TriggerringActionsFieldConstants.FIELD_UIVersionNumber],
                ModerationStatus = (ModerationStatus)listItem.FieldValues[TriggerringActionsFieldConstants.FIELD_ModerationStatus],
                ItemId = listItem.Id
            };

            yield return versionValue;
        }
    }
}
