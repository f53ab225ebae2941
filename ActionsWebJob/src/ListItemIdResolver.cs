/*
 * Reads a numeric id out of a fixed field of a list item whose text is a path. The text must start
 * with fieldName; the first segment after it is split at its last hyphen into a name and an id,
 * and the id counts only when the name matches lookupName. For example, fieldName "a", lookupName
 * "x/Doc" and text "a/Doc-7/z" give segment "Doc-7" and id 7, while any mismatch gives null.
 */
using System;
using System.Linq;
using Microsoft.SharePoint.Client;

internal sealed class ListItemIdResolver : IListItemResolver
{
    private readonly string fieldName;
    private readonly string lookupName;

    internal ListItemIdResolver(string fieldName, string lookupName)
    {
        this.fieldName = fieldName;
        // Only the last path segment is kept, so "x/Doc" is stored as "Doc".
        this.lookupName = lookupName.Split('/').Last();

    }

    private string GetFieldName()
    {
        return this.fieldName;
    }

    private string GetLookupValueName()
    {
        return this.lookupName;
    }

    public bool HasItems(ListItemCollection items)
    {
        return false;
    }

    public int? GetVersionId(ListItem item)
    {
        string fieldValue = (string)item[StringLookupCache.lh(512883517)];

        string segment = this.GetFirstSegment(fieldValue);

        return this.ParseLookupId(segment);
    }

    public string FormatVersionLabel(ListItem item, int? versionId)
    {
        return (string)item[StringLookupCache.lh(512883517)];
    }

    private int? ParseLookupId(string value)
    {
        int? result = null;

        if (!string.IsNullOrEmpty(value))
        {
            // The last hyphen is used, so "my-doc-3" gives the name "my-doc" and the id 3.
            int separatorIndex = value.LastIndexOf('-');

            if (separatorIndex != -1)
            {
                string name = value.Substring(0, separatorIndex);
                string idText = value.Substring(separatorIndex + 1);
                int id;

                if (string.Equals(name, this.GetLookupValueName(), StringComparison.OrdinalIgnoreCase) && int.TryParse(idText, out id))
                {
                    result = id;
                }
            }
        }

        return result;
    }

    private string GetFirstSegment(string value)
    {
        string result = string.Empty;

        // The match is case-insensitive and must start at position 0, and the value must not be
        // null.
        if (value.IndexOf(this.GetFieldName(), StringComparison.OrdinalIgnoreCase) == 0)
        {
            result = value.Substring(this.GetFieldName().Length).TrimStart('/').Split('/').First();
        }

        return result;
    }
}
