/*
 * Lazily maps each SharePoint list item version to a ListItemVersionValue tied to the current
 * change log's Id.
 */
using System.Collections.Generic;
using Microsoft.SharePoint.Client;
using zenririx.SPNotifications.Common.TriggeringActions;
using zenririx.SPNotifications.DataAccess.Entities;

internal sealed partial class ListItemVersionProvider
{
    // Convert the retrieved list item versions to version values of the current change log
    internal IEnumerable<ListItemVersionValue> GetVersionValues(ListItemCollection versions)
    {
        // Nothing runs until the result is enumerated, and an empty collection yields nothing.
        foreach (var version in versions)
        {
            var versionValue = new ListItemVersionValue();
            // GetChangeLog() is called again for every version.
            versionValue.ChangeLogId = GetChangeLog().Id;
            // These casts need each field loaded with exactly this type, or enumeration throws.
            versionValue.VersionValue = (string)version.FieldValues[TriggerringActionsFieldConstants.FIELD_UIVersionLabel];
            versionValue.VersionId = (int)version.FieldValues[TriggerringActionsFieldConstants.FIELD_UIVersionNumber];
            versionValue.ModerationStatus = (ModerationStatus)version.FieldValues[TriggerringActionsFieldConstants.FIELD_ModerationStatus];
            versionValue.ItemId = version.Id;

            yield return versionValue;
        }
    }
}
