using System.Collections.Generic;
using zenririx.CSOM.Normalizers;
using Microsoft.SharePoint.Client;

/// <summary>
/// Abstracts the obtention of the lookup items to refresh
/// </summary>
internal sealed class FieldValueConverterBuilder
{
    /// <summary>
    /// The Item to Recalculate item dictionary that contains the raw values
    /// </summary>
    private Dictionary<ListItem, object> _fieldValues;

    /// <summary>
    /// Th lookup item to refresh's list id
    /// </summary>
    private string _lookupListId;

    /// <summary>
    /// The lookup item to refresh's list item field name
    /// </summary>
    private string _lookupFieldName;

    internal FieldValueConverterBuilder(Dictionary<ListItem, object> fieldValues, string lookupListId, string lookupFieldName)
    {
        this._fieldValues = fieldValues;
        this._lookupFieldName = lookupFieldName;
        this._lookupListId = lookupListId;
    }

    /// <summary>
    /// Creates the lookup value converter for each item to recalculate
    /// </summary>
    /// <param name="rawValueConvertersFactory"></param>
    /// <param name="destinationList"></param>
    /// <returns></returns>
    public Dictionary<ListItem, ISPFieldValueConverter> BuildFieldConverters(RawValueConvertersFactory rawValueConvertersFactory, 
        string destinationList)
    {
        // Ensures there are no duplicated lookup entities to prevent: already initialized property exception
        var fieldToRefreshWithValueConverters = new Dictionary<ListItem, ISPFieldValueConverter>();

        // PrepareData only queues requests; a single ExecuteQueryRetry then loads them all in one
        // round trip.
        var requiresClientCall = false;
        var clientContext = rawValueConvertersFactory.Context;
        foreach (var item in _fieldValues)
        {
            var valueConverter = rawValueConvertersFactory
            .GetFieldConverter(_lookupListId, _lookupFieldName, item.Value, destinationList);

            if (valueConverter.PrepareData(clientContext))
            {
                requiresClientCall = true;
            }

            // Add throws on a duplicate item key, but the source is also a dictionary keyed by
            // item, so keys stay unique.
            fieldToRefreshWithValueConverters.Add(item.Key, valueConverter);
        }

        // When no converter queued anything, the server call is skipped entirely.
        if (requiresClientCall)
        {
            clientContext.ExecuteQueryRetry();
        }

        return fieldToRefreshWithValueConverters;
    }
}
