/*
 * Resolves list items by a single value field. It reports no items and no version id, and formats
 * the field's value as a Text-typed CAML Value element.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerUtilities.Utilities;

internal sealed class ListFieldValueProvider : IListItemResolver
{
    private readonly string _valueFieldName;

    internal ListFieldValueProvider(string valueFieldName)
    {
        _valueFieldName = valueFieldName;
    } 

    private string GetLookupValueFieldName()
    {
        return _valueFieldName;
    }

    public static bool StoresValueOnly(string valueFieldName)
    {
        return LookupFieldHelper.DoesBuiltinLookupFieldStoreValueOnly(valueFieldName);
    }

    public bool HasItems(ListItemCollection sourceData)
    {
        return false;
    }

    public int? GetVersionId(ListItem item)
    {
        return default(int?);
    }

    public string FormatVersionLabel(ListItem item, int? id)
    {
        var lookupField = GetLookupValueFieldName();
        var value = item.FieldValues[lookupField];
        // A value of 'Open' becomes <Value Type='Text'>Open</Value>, and a null value leaves the
        // element empty.
        return string.Format("<Value Type='Text'>{0}</Value>", value);
    }
}
