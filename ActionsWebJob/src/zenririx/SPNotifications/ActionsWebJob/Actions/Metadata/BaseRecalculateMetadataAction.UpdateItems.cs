using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using zenririx.CSOM.Normalizers;
using zenririx.SPNotifications.ActionsWebJob.Actions.Calculating;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Models;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Metadata
{
    public abstract partial class BaseRecalculateMetadataAction
    {
        /// <summary>
        /// Writes each loaded target item (folders excepted) the source value chosen for it (null
        /// clears the field) into the target column, as the init's MetadataInheritanceProcessor
        /// does: the values are converted with the source column's type, the item's current target
        /// value is the original, one round trip sends the updates, then broken updates are
        /// reported as user errors.
        /// </summary>
        protected void UpdateItems(UnitOfWork unitOfWork, MetadataInheritance metadataInheritance, Dictionary<ListItem, object> itemValues, RecalculateActionConfiguration configuration)
        {
            var items = itemValues.Keys.Where(item => item.FileSystemObjectType != FileSystemObjectType.Folder).ToList();
            if (items.Count == 0)
            {
                return;
            }

            var context = (ClientContext)items[0].Context;

            var converters = new FieldValueConverterBuilder(itemValues, metadataInheritance.SourceColumnType, metadataInheritance.SourceColumnName)
                .BuildFieldConverters(new RawValueConvertersFactory(ConverterTypes.Update, context), string.Empty);

            var originalValues = items.ToDictionary(item => item, item => item[metadataInheritance.TargetColumnName]);
            var originalConverters = new FieldValueConverterBuilder(originalValues, metadataInheritance.SourceColumnType, metadataInheritance.SourceColumnName)
                .BuildFieldConverters(new RawValueConvertersFactory(ConverterTypes.Update, context), metadataInheritance.SourceChangeLogColumnRef.GetColumnData());

            var formValues = new Dictionary<int, IList<ListItemFormUpdateValue>>();
            foreach (var item in items)
            {
                formValues.Add(item.Id, this.UpdateListItem(item, new UpdateItemConfiguration
                {
                    FieldName = metadataInheritance.TargetColumnName,
                    Converter = converters[item],
                    OriginalConverter = originalConverters[item]
                }));
            }

            context.ExecuteQueryRetry();
            this.LogUpdateListItem(formValues, unitOfWork);
        }

        /// <summary>
        /// The stored source value of the looked-up source item, or null when there is none.
        /// </summary>
        protected BaseListValue GetValueFromSource(int? lookupId, IEnumerable<BaseListValue> sourceValues)
        {
            return sourceValues.FirstOrDefault(value => value.ItemId == lookupId);
        }
    }
}
