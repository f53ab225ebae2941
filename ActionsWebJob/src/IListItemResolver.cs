using Microsoft.SharePoint.Client;

/// <summary>
/// Resolves, for a source list item of a calculation, the id of the item it belongs to (its parent
/// through the relationship of the calculation) and the raw text of that relationship.
/// </summary>
internal interface IListItemResolver
{
    /// <summary>
    /// Queues on the items' context whatever must be loaded before the ids can be resolved; true
    /// when something was queued, so the caller executes the query first.
    /// </summary>
    bool HasItems(ListItemCollection items);

    int? GetVersionId(ListItem item);

    string FormatVersionLabel(ListItem item, int? versionId);
}
