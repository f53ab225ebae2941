using System.Collections.Generic;
using System.Linq;

using Microsoft.SharePoint.Client;

using zenririx.SPNotifications.DataAccess.Entities.Aggregations;
using zenririx.SPNotifications.DataAccess.Models;

/// <summary>
/// Handles the obtention of the intended source item rows
/// </summary>
internal sealed class AggregationValueMapper
{
    private readonly Aggregation _aggregation;
    private readonly IListItemResolver _evaluatorProvider;

    internal AggregationValueMapper(Aggregation aggregation,
        IListItemResolver evaluatorProvider)
    {
        _aggregation = aggregation;
        _evaluatorProvider = evaluatorProvider;
    }

    /// <summary>
    /// Validates the values from the list items
    /// </summary>
    /// <param name="listItems"></param>
    /// <returns></returns>
    public bool CanMap(ListItemCollection listItems)
    {
        return _evaluatorProvider.HasItems(listItems);
    }

    /// <summary>
    /// Transforms list items into aggregation values container objects to be sent to the data base.
    /// </summary>
    /// <param name="listItems"></param>
    /// <returns></returns>
    public List<AggregationValueModel> MapItems(ListItemCollection listItems)
    {
        var values = new List<AggregationValueModel>();

        foreach (var item in listItems)
        {
            var parentId = _evaluatorProvider.GetVersionId(item);

            // Items without a parent get -1.
            var parentIdValue = parentId.HasValue ? parentId.Value : -1;

            // The nullable parent id is passed through so the resolver can handle items without a
            // parent.
            var relationshipRawValue = _evaluatorProvider.FormatVersionLabel(item, parentId);

            values.Add(CreateModel(item, parentIdValue, relationshipRawValue));
        }

        return values;
    }

    /// <summary>
    /// Adds to values one aggregation value per loaded item; what the resolver queued (parent
    /// folders, lookups) is loaded first, in one round trip.
    /// </summary>
    public void PostProcess(ListItemCollection listItems, List<AggregationValueModel> values)
    {
        if (CanMap(listItems))
        {
            listItems.Context.ExecuteQuery();
        }

        values.AddRange(MapItems(listItems));
    }

    private AggregationValueModel CreateModel(ListItem rawValue, int parentId, string relationshipRawValue)
    {
        return new AggregationValueModel
        {
            ItemId = rawValue.Id,
            Value = string.IsNullOrEmpty(_aggregation.SourceColumnName) ? string.Empty : rawValue.FieldValues[_aggregation.SourceColumnName],
            ParentId = parentId,
            AggregationId = _aggregation.Id,
            IsFolder = rawValue.FileSystemObjectType == FileSystemObjectType.Folder,
            RelationshipRawValue = relationshipRawValue
        };
    }
}
