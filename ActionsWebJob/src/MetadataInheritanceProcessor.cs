/*
 * Copies a source column's values onto a target column of changed list items, following the
 * inheritance rules it was given. For each changed item, the lookup's parent id is used to read
 * the parent's stored source value from a repository chosen by column type. Converters are built
 * from that source value and from the item's current target value, and the item wrapper turns each
 * pair into form update values for non-folder items. Base processing runs first. Then the
 * SharePoint query runs, and the collected form values are persisted through the unit of work.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using zenririx.CSOM.Normalizers;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Models;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.ValueProviders.ItemsProcessingManagers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance;
using zenririx.SPNotifications.DataAccess.Factories;
using zenririx.SPNotifications.DataAccess.Repositories.ListValues;

internal sealed class MetadataInheritanceProcessor : InitActionItemsProcessor
{
    private readonly MetadataInheritance _inheritanceRules;

    internal MetadataInheritanceProcessor(UnitOfWork unitOfWork, ClientContext currentSPContext
        , MetadataInheritance inheritanceRules, ILogger logger) : base(unitOfWork, currentSPContext, logger)
    {
        _inheritanceRules = inheritanceRules;
    }

    public override void Process(ItemsProcessingConfiguration processingInfo, ListItemCollection spItems
        , IEnumerable<BaseListValue> changedItems)
    {
        base.Process(processingInfo, spItems, changedItems);
        // The change log comes from the rule's source column reference, not from the processed
        // items.
        int changeLogId = this._inheritanceRules.SourceChangeLogColumnRef.GetChangeLogId();
        string sourceChangeLogFieldValue = this._inheritanceRules.SourceChangeLogColumnRef.GetColumnData();
        ChangeLog changeLog = this.UnitOfWork.ChangeLogRepository.GetByID(changeLogId);
        var linkedItems = changedItems.OfType<LookupListValue>().ToArray();
        var factory = new ListValuesRepositoryFactory(this.UnitOfWork);
        IListValuesRepository repository = factory.GetRepository(this._inheritanceRules.SourceColumnType);
        // Only lookup values with a positive parent id are queried, and duplicates are removed so
        // each id is requested once.
        var allItemsIds = linkedItems.Where(i => i.ParentId > 0).Select(i => i.ParentId.Value).Distinct().ToArray();
        // Reads the source column's stored values for those parent ids within the source change
        // log.
        var sourceValues = repository.GetValues(allItemsIds, changeLog.Id, this._inheritanceRules.SourceColumnName);

        // Each SharePoint item is mapped to its parent's raw source value, or to null when none
        // was found, and the converters are built from that map.
        var sourceValuesBridge = new FieldValueConverterBuilder(GetSPItemsPropertyValues(spItems, linkedItems, sourceValues)
                , this._inheritanceRules.SourceColumnType, this._inheritanceRules.SourceColumnName);

        RawValueConvertersFactory converterSourceFactory = new RawValueConvertersFactory(ConverterTypes.Update, this.Context);
        //get converters for all items from the source value
        var converters = sourceValuesBridge.BuildFieldConverters(converterSourceFactory, string.Empty);
        var targetValues = GetSPItemsPropertyValues(spItems,
            this._inheritanceRules.TargetColumnName);

        RawValueConvertersFactory converterTargetFactory = new RawValueConvertersFactory(ConverterTypes.Update, this.Context);
        // The target converters use the source column's type and name over the target's current
        // values, so old and new values are handled as the same field type.
        FieldValueConverterBuilder destinations = new FieldValueConverterBuilder(targetValues
            , this._inheritanceRules.SourceColumnType, this._inheritanceRules.SourceColumnName);
        // Unlike the source converters, which get string.Empty, these receive the source change
        // log column data.
        var originalConverters = destinations.BuildFieldConverters(converterTargetFactory, sourceChangeLogFieldValue);

        Dictionary<int, IList<ListItemFormUpdateValue>> formValues = 
            new Dictionary<int, IList<ListItemFormUpdateValue>>();
        foreach (ListItem item in spItems)
        {
            //Folders are not updated
            if (item.FileSystemObjectType != FileSystemObjectType.Folder)
            {
                ListItemUpdater itemWrapper = new ListItemUpdater(item);
                UpdateItemConfiguration config = new UpdateItemConfiguration()
                {
                    FieldName = this._inheritanceRules.TargetColumnName,
                    Converter = converters[item],
                    OriginalConverter = originalConverters[item]
                };
                var itemFormValues = itemWrapper.BuildUpdateValues(config);
                // Dictionary.Add throws on a repeated id, so item ids in the batch must be
                // distinct.
                formValues.Add(item.Id, itemFormValues);
            }
        }

        // Runs pending SharePoint requests once for the whole batch, before the form values are
        // written to the database.
        this.Context.ExecuteQueryRetry();
        this.PersistFormUpdates(formValues, this.UnitOfWork);
    }

    private Dictionary<ListItem, object> GetSPItemsPropertyValues(ListItemCollection items, LookupListValue[] linkedItems
        , IEnumerable<BaseListValue> changedItems)
    {
        Dictionary<ListItem, object> result = new Dictionary<ListItem, object>();

        foreach (var item in items)
        {
            // Pairs the item with its lookup value by item id. It then takes the first value whose
            // ItemId equals that lookup's ParentId. For example, item 7 with ParentId 3 gets the
            // RawValue of the value with ItemId 3.
            var neededLinkedItem = linkedItems.FirstOrDefault(i => i.ItemId == item.Id);
            var sourceValue = changedItems.FirstOrDefault(v => v.ItemId == neededLinkedItem.ParentId);
            result.Add(item, sourceValue?.RawValue);
        }

        return result;
    }

    private Dictionary<ListItem, object> GetSPItemsPropertyValues(ListItemCollection items
        , string spFieldName)
    {
        Dictionary<ListItem, object> result = new Dictionary<ListItem, object>();
        // Every item, folders included, is mapped to its current value in the named field.
        foreach (var item in items)
        {
            result.Add(item, item[spFieldName]);
        }

        return result;
    }


}
