/*
 * Reads lookup-style field values from list items into LookupListValue records, one per item for
 * each change log the configured columns refer to. The constructor picks one field reader for the
 * column. Both reading and the update check go through that reader, which gives each item's parent
 * id and then the raw value for that id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerUtilities;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Models;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.ValueProviders;
using zenririx.SPNotifications.ActionsWebJob.Values;
using zenririx.SPNotifications.DataAccess.Entities;

/// <summary>
/// ValusProvider for field types from list of <see cref="LookupListValue"/> values.
/// </summary>
internal sealed class LookupListValueProvider : ValueProvider<List<LookupListValue>>
{
    private readonly FieldReaderBase relationshipValueProvider;

    public LookupListValueProvider(ValueProviderConfiguration valueProviderConfiguration, ChangeLogColumn changeLogColumn) : base(valueProviderConfiguration, changeLogColumn)
    {
        // Order matters: a column whose name is an A1 expression name gets
        // A1ExpressionValueProvider even if its field type is USER or LOOKUP. Types matched by no
        // branch fall back to LookupIdFieldReader.
        if (A1ExpressionValueProvider.IsA1ExpressionName(changeLogColumn.FieldName))
        {
            relationshipValueProvider = new A1ExpressionValueProvider(changeLogColumn.FieldName);
        }
        else if (this.Field.FieldType == GeneralConstants.FIELD_TYPES.USER)
        {
            relationshipValueProvider = new ListReceivingFieldValueProvider(valueProviderConfiguration.ListUrl, changeLogColumn.RelatedListUrl);
        }
        else if (this.Field.FieldType == GeneralConstants.FIELD_TYPES.LOOKUP)
        {
            relationshipValueProvider = new LookupFieldResolver(changeLogColumn.FieldName, valueProviderConfiguration.ListUrl);
        }
        else
        {
            relationshipValueProvider = new LookupIdFieldReader(changeLogColumn.FieldName);
        }
    }
    private FieldReaderBase GetRelationshipValueProvider()
    {
        return relationshipValueProvider;
    }

    public override List<LookupListValue> ReadLookupValues(ListItemCollection items)
    {

        List<LookupListValue> changes = new List<LookupListValue>();
        string configuredToken = this.Config.ChangeToken;

        // Check for changes after the last retrieved date/token (not including it)
        foreach (ChangeLog changeLog in this.Config.ChangeLogColumns.Select(it => it.ChangeLog).Distinct())
        {
            // When no token was configured, each change log's own last token is used.
            string changeToken = configuredToken;
            if (string.IsNullOrEmpty(changeToken))
            {
                changeToken = changeLog.LastChangeToken;
            }

            // The token must have at least four ';'-separated segments with a long in the fourth;
            // otherwise this throws and no values are returned. Every value built for this change
            // log records that number.
            long newLastScannedToken = long.Parse(changeToken.Split(';')[3]);

            // Example: two distinct change logs and 10 items give 20 values, each item once per
            // change log.
            foreach (ListItem item in items)
            {
                ListItemUpdater listItemUpdater = new ListItemUpdater(item);

                // IsCheckedOut also becomes true for items that are not the latest version,
                // because it comes from ListItemUpdater.IsFieldSet.
                var value = new LookupListValue()
                {
                    ChangeLogId = changeLog.Id,
                    FieldName = this.Field.GetDbFieldName(),
                    LastChangeLogToken = newLastScannedToken,
                    IsCheckedOut = listItemUpdater.IsFieldSet(),
                    ItemId = item.Id,
                    IsFolder = item.FileSystemObjectType == FileSystemObjectType.Folder
                };

                value.ParentId = GetRelationshipValueProvider().GetItemId(item);

                // The raw value is read with the parent id found just above, so these two calls
                // must stay in this order.
                value.RawValue =GetRelationshipValueProvider().GetItemField(item, value.ParentId);

                changes.Add(value);
            }
        }

        return changes;
    }

    public override bool ShouldUpdate(ListItemCollection spListItemCollection, ClientContext cc)
    {
        // The base check always runs; the reader can only turn a false result into true, never the
        // reverse.
        bool result = base.ShouldUpdate(spListItemCollection, cc);

        if (GetRelationshipValueProvider().HasItems(spListItemCollection))
        {
            result = true;
        }

        return result;
    }
}
