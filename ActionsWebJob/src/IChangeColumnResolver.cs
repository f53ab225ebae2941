using System.Collections.Generic;
using Microsoft.SharePoint.Client;
using zenririx.SPNotifications.DataAccess.Entities;

/// <summary>
/// Turns the items of one batch into the stored values of one change log column
/// (ListValueProviderBase and its providers; ActionsBatchValueLoader reads them through it).
/// </summary>
internal interface IChangeColumnResolver
{
    /// <summary>
    /// The change log column the values are made for.
    /// </summary>
    ChangeLogColumn Column { get; }

    ChangeLogColumn GetChangeColumn();

    /// <summary>
    /// Lets the column's converters load what they need; true when any item has data to convert.
    /// </summary>
    bool HasChanges(ListItemCollection items, ClientContext context);

    IEnumerable<BaseListValue> GetListValues(ListItemCollection items);

    /// <summary>
    /// The values of the items, as the loader stores them.
    /// </summary>
    IEnumerable<BaseListValue> GetBaseListValues(ListItemCollection items);
}
