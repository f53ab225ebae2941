/*
 * Base for providers that read one change-log column's values from loaded list items, with
 * subclasses building the typed list in GetListValues. It keeps one field value converter for each
 * item id, created the first time that id is seen from the column's type, name and data plus the
 * item's value, and reused afterwards. GetBaseListValues prepares the converters through
 * HasChanges before returning values. ConvertValue looks up a converter by item id, so it throws
 * KeyNotFoundException for any id not yet prepared.
 */
using Microsoft.SharePoint.Client;
using zenririx.CSOM.Normalizers;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.ValueProviders;
using zenririx.SPNotifications.DataAccess.Entities;
using System.Collections;
using System.Collections.Generic;

internal abstract class ListValueProviderBase<T0> : IChangeColumnResolver
    where T0 : IList
{
    #region Private Fields


    private readonly ValueProviderConfiguration providerSettings;

    private readonly ChangeLogColumn changeLogColumn;

    /// <summary>
    /// The converters live as long as this instance, so an item id seen in an earlier batch keeps
    /// its first converter.
    /// </summary>
    private Dictionary<int, ISPFieldValueConverter> spFieldValueNormalizers = new Dictionary<int, ISPFieldValueConverter>();

    #endregion
    #region Constructor

    protected ListValueProviderBase(ValueProviderConfiguration configuration, ChangeLogColumn changeLogColumn)
    {
        this.providerSettings = configuration;

        this.changeLogColumn = changeLogColumn;
    }
    #endregion
    #region Protected Methods

    protected ValueProviderConfiguration GetConfiguration()
    {
        return this.providerSettings;
    }

    #endregion

    #region IChangeColumnResolver

    public ChangeLogColumn GetChangeColumn()
    {
        return this.changeLogColumn;
    }

    IEnumerable<BaseListValue> IChangeColumnResolver.GetListValues(ListItemCollection items)
    {
        // The cast succeeds only if the subclass's list type is an IEnumerable of BaseListValue,
        // and throws InvalidCastException otherwise.
        return (IEnumerable<BaseListValue>)this.GetListValues(items);
    }

    public ChangeLogColumn Column => this.GetChangeColumn();

    // The loader reads the values through this: the converters of the items are prepared first, as ConvertValue needs them.
    public IEnumerable<BaseListValue> GetBaseListValues(ListItemCollection items)
    {
        // The items' context must be a ClientContext, or this cast throws.
        this.HasChanges(items, (ClientContext)items.Context);
        return ((IChangeColumnResolver)this).GetListValues(items);
    }

    #endregion

    #region Public Methods

    public string ConvertValue(int itemId, object val)
    {
        return this.spFieldValueNormalizers[itemId].Convert() as string;
    }

    public abstract T0 GetListValues(ListItemCollection items);

    /// <summary>
    /// Returns true if PrepareData reports true for any item, and false for an empty collection.
    /// Cached converters are prepared again on each call, alongside new ones.
    /// </summary>
    public virtual bool HasChanges(ListItemCollection items, ClientContext context)
    {
        RawValueConvertersFactory factory = new RawValueConvertersFactory();

        var column = this.GetChangeColumn();

        string sourceFieldInternalName = column.FieldName;

        bool result = false;

        foreach (ListItem item in items)
        {
            object sourceFieldValue = item[sourceFieldInternalName];

            int itemId = item.Id;

            ISPFieldValueConverter converter = null;

            // Get converter
            if (spFieldValueNormalizers.ContainsKey(itemId))
            {
                converter = spFieldValueNormalizers[itemId];
            }
            else
            {
                // The item's current value is captured into the converter only when the converter
                // is created, so later values for the same id are not read.
                converter = factory.GetFieldConverter(column.FieldType, column.FieldName, sourceFieldValue, column.ColumnData);

                spFieldValueNormalizers.Add(itemId, converter);
            }

            // Prepare converter
            if (converter.PrepareData(context))
            {
                result = true;
            }
        }

        return result;
    }

    #endregion
}
