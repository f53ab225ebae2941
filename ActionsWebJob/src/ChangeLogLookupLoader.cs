/*
 * Builds one lookup value record per list item for each distinct change log among the configured
 * columns. The constructor picks a single resolver from the column: one for value-only fields,
 * otherwise one chosen by field type. That resolver fills each record's parent id and raw value.
 * It also makes HasChanges report a change whenever it finds items.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.ValueProviders;
using zenririx.SPNotifications.DataAccess.Entities;

internal sealed class ChangeLogLookupLoader : ListValueProviderBase<List<LookupListValue>>
{
    private readonly IListItemResolver _resolver;

    public ChangeLogLookupLoader(ValueProviderConfiguration configuration, ChangeLogColumn column)
        : base(configuration, column)
    {
        // A value-only field takes precedence, so the field type checks below are skipped for it.
        if (ListFieldValueProvider.StoresValueOnly(column.FieldName))
        {
            _resolver = new ListFieldValueProvider(column.FieldName);
            return;
        }

        string fieldType = GetChangeColumn().FieldType;
        if (fieldType == "<related-list-field-type>")
        {
            _resolver = new ListItemIdResolver(configuration.ListUrl, column.RelatedListUrl);
        }
        else if (fieldType == "<synchronized-lookup-field-type>")
        {
            _resolver = new LookupItemsSynchronizer(column.FieldName, configuration.ListUrl);
        }
        else
        {
            _resolver = new LookupFieldAccessor(column.FieldName);
        }
    }

    private IListItemResolver GetResolver()
    {
        return _resolver;
    }

    public override List<LookupListValue> GetListValues(ListItemCollection items)
    {
        List<LookupListValue> values = new List<LookupListValue>();
        string configuredToken = GetConfiguration().ChangeToken;
        // Distinct removes change logs that compare equal, so a change log shared by several
        // columns gets one pass over the items.
        foreach (ChangeLog changeLog in GetConfiguration().ChangeLogColumns.Select(column => column.ChangeLog).Distinct())
        {
            // When no token was configured, each change log's own last token is used.
            string changeToken = string.IsNullOrEmpty(configuredToken)
                ? changeLog.LastChangeToken
                : configuredToken;
            // The fourth ';'-separated part is parsed as a long, the same part ChangeTokenTrimmer
            // reads as ticks; for "a;b;c;42;e" it stores 42. A token with fewer than four parts or
            // a non-numeric part throws and ends the whole call.
            long lastChangeLogToken = long.Parse(changeToken.Split(';')[3]);
            foreach (ListItem item in items)
            {
                ListItemUpdater updater = new ListItemUpdater(item);
                LookupListValue value = new LookupListValue()
                {
                    ChangeLogId = changeLog.Id,
                    FieldName = GetChangeColumn().GetDbFieldName(),
                    LastChangeLogToken = lastChangeLogToken,
                    IsCheckedOut = updater.IsFieldSet(),
                    ItemId = item.Id,
                    IsFolder = item.FileSystemObjectType == FileSystemObjectType.Folder
                };
                // ParentId is set first because the resolver's label formatting takes it as input.
                value.ParentId = GetResolver().GetVersionId(item);
                ((BaseListValue)value).RawValue = GetResolver().FormatVersionLabel(item, value.ParentId);
                values.Add(value);
            }
        }

        return values;
    }

    public override bool HasChanges(ListItemCollection items, ClientContext context)
    {
        bool hasChanges = base.HasChanges(items, context);
        // The resolver is always asked, even when the base check already returned true; either one
        // finding changes is enough.
        if (GetResolver().HasItems(items))
        {
            hasChanges = true;
        }

        return hasChanges;
    }
}
