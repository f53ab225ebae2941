/*
 * Produces list values for change tracking. For each distinct change log referenced by the
 * configured change-log columns, it emits one value per item. Each value records the change log
 * id, the item's converted field value, the updater's IsFieldSet result as IsCheckedOut, and the
 * numeric part of the token.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Models;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.ValueProviders;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using System;
using zenririx.CSOM;
using zenririx.PartnerPortal.Connectors.SharePointOnline.SharePoint.Extensions;
using zenririx.SPApps.Common.ServerUtilities.Utilities;
using System.Collections.Generic;
using System.Linq;

internal sealed class ChangeLogValueProvider : ListValueProviderBase<List<ListValue>>
{
    internal ChangeLogValueProvider(
        ValueProviderConfiguration configuration,
        ChangeLogColumn changeLogColumn
        ) : base(configuration, changeLogColumn) { }

    public override List<ListValue> GetListValues(ListItemCollection items)
    {
        var values = new List<ListValue>();
        var configuredToken = GetConfiguration().ChangeToken;

        // Set new value
        foreach (var changeLog in GetConfiguration().ChangeLogColumns.Select(c => c.ChangeLog).Distinct())
        {
            // When no token was configured, each change log's own last token is used.
            var changeToken = string.IsNullOrEmpty(configuredToken) ? changeLog.LastChangeToken : configuredToken;
            // The fourth ';'-separated segment is parsed as the token number, so a token
            // 'a;b;c;42' gives 42. A token with fewer than four segments, or a non-numeric fourth
            // segment, throws.
            var lastChangeLogToken = long.Parse(changeToken.Split(';')[3]);

            // Two change logs and three items give six values.
            foreach (ListItem item in items)
            {
                var listItemUpdater = new ListItemUpdater(item);

                values.Add(new ListValue()
                {
                    ChangeLogId = changeLog.Id,
                    FieldName = GetChangeColumn().GetDbFieldName(),
                    LastChangeLogToken = lastChangeLogToken,
                    IsCheckedOut = listItemUpdater.IsFieldSet(),
                    ItemId = item.Id,
                    RawValue = ConvertValue(item.Id, item.FieldValues[GetChangeColumn().FieldName])
                });
            }
        }
        return values;
    }
}
