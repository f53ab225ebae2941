/*
 * Reads a lookup field of a SharePoint list item by internal name, reporting its lookup id as the
 * version id and building an "id;#value" label; HasItems always returns false.
 */
using Microsoft.SharePoint.Client;

internal sealed class LookupIdFieldReader : IListItemResolver
{
    private readonly string _internalFieldName;

    internal LookupIdFieldReader(string fieldInternalName)
    {
        this._internalFieldName = fieldInternalName;
    }


    public string GetFieldName()
    {
        return this._internalFieldName;
    }

    public bool HasItems(ListItemCollection currentItems)
    {
        return false;
    }

    /// <summary>
    /// Returns null when the field value is not a FieldLookupValue, which includes an empty field.
    /// </summary>
    public int? GetVersionId(ListItem item)
    {
        int? lookupId = null;

        var lookupValue = item.FieldValues[this.GetFieldName()] as FieldLookupValue;

        if (lookupValue != null)
        {
            lookupId = lookupValue.LookupId;
        }

        return lookupId;
    }

    public string FormatVersionLabel(ListItem item, int? referenceItemId)
    {
        if (referenceItemId.HasValue)
        {
            var lookupValue = item.FieldValues[this.GetFieldName()] as FieldLookupValue;

            // For LookupId 5 and LookupValue Draft this gives "5;#Draft"; referenceItemId only
            // decides whether a label is built, and its value is not used.
            return string.Format("{0};#{1}", lookupValue.LookupId, lookupValue.LookupValue);
        }

        return null;
    }
}
