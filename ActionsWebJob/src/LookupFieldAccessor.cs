/*
 * Reads a lookup field from a SharePoint list item. The lookup id serves as the version id, and
 * the label is formatted from the id and the lookup text; HasItems always reports false.
 */
using Microsoft.SharePoint.Client;

internal sealed class LookupFieldAccessor : IListItemResolver
{
    private readonly string fieldName;

    internal LookupFieldAccessor(string fieldName)
    {
        this.fieldName = fieldName;
    }

    public string GetFieldName()
    {
        return fieldName;
    }

    public bool HasItems(ListItemCollection items)
    {
        return false;
    }

    public int? GetVersionId(ListItem item)
    {
        int? lookupId = null;
        // The as-cast yields null for a missing or non-lookup value, so the method returns null.
        var lookupValue = item.FieldValues[GetFieldName()] as FieldLookupValue;
        if (lookupValue != null)
        {
            lookupId = lookupValue.LookupId;
        }
        return lookupId;
    }

    public string FormatVersionLabel(ListItem item, int? lookupId)
    {
        // A label is produced only when an id is supplied, and the field is read from the item
        // again.
        if (lookupId.HasValue)
        {
            var lookupValue = item.FieldValues[GetFieldName()] as FieldLookupValue;
            return string.Format(StringLookupCache.lh(512884355), lookupValue.LookupId, lookupValue.LookupValue);
        }
        return null;
    }
}
