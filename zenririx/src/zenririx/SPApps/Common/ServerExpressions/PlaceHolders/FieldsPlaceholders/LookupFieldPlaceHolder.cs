using CalculatedExpression = zenririx.Common.ServiceData.Calculations.CalculatedExpression;
namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.FieldsPlaceholders
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using zenririx.CSOM.ColumnDataRetrievers;
    using zenririx.CSOM.Normalizers;
    using zenririx.Common.ServiceData.Calculations;
    using zenririx.PartnerPortal.Shared.DataConnectorField;
    using zenririx.SPApps.Common.CamlQuery;
    using zenririx.SPApps.Common.ServerExpressions.FieldsInfo;

    using Microsoft.SharePoint.Client;

    using FieldLookupValue = zenririx.CSOM.Normalizers.FieldValues.FieldLookupValue;

    /// <summary>
    /// Reference to the field.
    /// </summary>
    [SPFieldValueType("Lookup")]
    [SPFieldValueType("LookupMulti")]
    [SPFieldValueType("DataConnectorSPList")]
    [SPFieldValueType("DataConnectorSPListMulti")]
    public partial class LookupFieldPlaceHolder : FieldPlaceHolderContext
    {
        #region init

        /// <summary>
        /// Separator constant used to join multi results.
        /// </summary>
        private static string mvSeparatorConst = ",";

        #endregion

        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LookupFieldPlaceHolder"/> class.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="fieldInfo">The fieldinfo.</param>
        public LookupFieldPlaceHolder(string key, LookupFieldInfo fieldInfo) : base(key, fieldInfo)
        {
        }

        #endregion

        /// <summary>
        /// Gets the lookup field info.
        /// </summary>
        private LookupFieldInfo LookupInfo => this.FieldInfo as LookupFieldInfo;

        /// <summary>
        /// Gety or sets the lookup key.
        /// </summary>
        [PlaceHolderContextDefinition("Key", Key = "Key")]
        public object LookupKey
        {
            get
            {
                // A single-value field holds one FieldLookupValue; anything else, including null,
                // yields null here.
                if (!LookupInfo.AllowMultiple)
                {
                    return (FieldValue as FieldLookupValue)?.LookupId;
                }

                // Multi-value fields hold a FieldLookupValue array; ids are joined with a comma,
                // e.g. ids 3 and 7 give "3,7", and an empty array gives null rather than an empty
                // string.
                return (FieldValue != null && ((FieldLookupValue[])FieldValue).Any()) ? string.Join(mvSeparatorConst, ((FieldLookupValue[])FieldValue).Select(v => v.LookupId)) : null;
            }
        }

        /// <summary>
        ///  Gets or sets the value.
        /// </summary>
        [PlaceHolderContextDefinition("Value", Key = "Value")]
        public object LookupValue
        {
            get
            {
                if (!LookupInfo.AllowMultiple)
                {
                    return (FieldValue as FieldLookupValue)?.LookupValue;
                }

                // Same joining as the key, over display values; an empty array gives null.
                return (FieldValue != null && ((FieldLookupValue[])FieldValue).Any()) ? string.Join(mvSeparatorConst, ((FieldLookupValue[])FieldValue).Select(v => v.LookupValue)) : null;
            }
        }

        /// <inheritdoc cref="FieldPlaceHolderContext"/>
        public override object IsEmpty
        {
            get
            {
                if (FieldValue == null)
                {
                    return true;
                }

                if (LookupInfo.AllowMultiple)
                {
                    // A multi value counts as empty when it is not an array, has no entries, or
                    // every entry has an empty display value.
                    return !(FieldValue is FieldLookupValue[] multiFieldValue) ||
                           multiFieldValue.Length == 0 || multiFieldValue.All(v => string.IsNullOrEmpty(v.LookupValue));
                }

                // A non-null single lookup value is never treated as empty here, even if its
                // display value is blank.
                return false;
            }
        }

        /// <inheritdoc cref="FieldPlaceHolderContext"/>
        protected internal override void Evaluate(ExpressionDataSource dataSource)
        {
            try
            {
                base.Evaluate(dataSource);

                var propInfo = this.GetFieldProperty();

                var keySplitters = this.Key.Split('.').ToList();

                // Chain resolution only runs for dotted keys that do not name a property of this
                // placeholder, and only when the formula accelerator flag matches the current
                // accelerator setting.
                if (CalculatedExpression.ExpressionAcceleratorType.FormulaAccelerator.HasFlag(PlaceHoldersProvider.AcceleratorsToUseIn) &&
                    propInfo == null && keySplitters.Count > 1)
                {
                    var lookupContext = new LookupFieldContext();
                    lookupContext.SetValueText(this.Key);
                    lookupContext.SetLookupInfo(this.LookupInfo);
                    lookupContext.SetLookupItems(this.RawLookupValues(this.FieldValue));
                    // Locking records whether the starting field is multi-valued; the final
                    // assignment uses this to decide between a single value and an array.
                    lookupContext.Lock(this.LookupInfo.AllowMultiple);

                    this.GetLookupData(lookupContext);
                }
            }
            catch (Exception ex)
            {
                // Rethrowing this way resets the stack trace of the caught exception.
                throw ex;
            }
        }

        /// <summary>
        ///  Given the key a look up data, gets the final value in the reference chain.
        /// </summary>
        /// <param name="lookupContext">The data holder object.</param>
        private void GetLookupData(LookupFieldContext lookupContext)
        {
            // sample: MyLookup.ID.Title
            // MyLookup.ID.Title -->
            //   MyLookup [ID 100 ] -> Title Value is "MyTitleValue"
            //   MyLookup [ID 120] -> Title "MyTitleValue2"
            //   MyLookup [ID 110] -> Title "MyTitleValue3"
            var state = new ResolutionState();
            state.Owner = this;
            state.SourceValue = lookupContext;

            // With no usable lookup values there is nothing to query; a ".Count" key then yields
            // true, any other key yields the raw items.
            if (!this.HasRawLookupValues(state.SourceValue))
            {
                if (state.SourceValue.GetValueText().EndsWith(".Count", StringComparison.OrdinalIgnoreCase))
                {
                    this.FieldValue = this.Value = true;
                    return;
                }

                this.FieldValue = this.Value = state.SourceValue.GetLookupItems();
                return;
            }

            var lookupList = this.GetLookupList(state.SourceValue);
            state.TargetField = this.GetBaseLookupField(lookupList, state.SourceValue);

            var loopupListItems = this.GetListItemCollection(lookupList, state.SourceValue);

            // One round trip loads the target field and every per-item query queued above; the
            // field properties below depend on it.
            ClientContext.ExecuteQueryRetry();
            this.LoadFieldProperties(state.TargetField);

            // Each query has a row limit of 1, so only the first row of each collection is used.
            var lookupItems = loopupListItems.Select(l => l.FirstOrDefault()).Where(l => l != null).ToList();
            state.FieldInternalName = this.GetRetrieverFieldInfo(state.TargetField, lookupList);
            var lookupFields = this.GetLookupFields(ClientContext, lookupItems, state.TargetField, state.FieldInternalName);

            state.LookupInfo = FieldsInfoProvider.CreateFromSPField(state.TargetField);
            state.PathParts = state.SourceValue.GetValueText().Split('.').ToList();
            // Three-part keys ending in a count command or the formatted suffix are treated as
            // terminal; see CountField.
            state.IsLookupPath = this.CountField(state.PathParts);

            state.ConverterFactory = new RawValueConvertersFactory(ConverterTypes.PlaceHolders);

            // select lookup value
            var valuesToAssign = lookupFields.SelectMany(lookupField => state.ResolveValues(lookupField));

            // Non-terminal paths either recurse into the next list or assign the resolved values
            // directly.
            if (!state.IsLookupPath)
            {
                var remainingKeys = this.GetRemainingKeys(state.SourceValue);

                if (remainingKeys.Count > 0)
                {
                    // The context key is shortened to the remaining path before recursion, so each
                    // level consumes one segment.
                    state.SourceValue.SetValueText(string.Join(pathSeparator, remainingKeys));

                    var isLookupField = state.TargetField.FieldTypeKind == FieldType.Lookup;
                    var isDataConnector = new DataConnectorFieldPropertiesProvider(state.TargetField.ClientSideComponentProperties).IsAnySPListDataConnector;

                    // the lookuped field references another list, continue with the next level
                    if (isLookupField || isDataConnector)
                    {
                        state.SourceValue.SetLookupInfo((LookupFieldInfo)state.LookupInfo);
                        state.SourceValue.Lock(state.SourceValue.GetLookupInfo().AllowMultiple);
                        // Resolved values of this level become the lookup items of the next level,
                        // making the recursion depth equal to the number of chained lookups.
                        state.SourceValue.SetLookupItems(valuesToAssign.ToArray());

                        this.GetLookupData(state.SourceValue);
                        return;
                    }
                }

                // A single value is returned only when neither the start field nor this field
                // allow multiple values; otherwise an array is returned.
                this.Value = !state.SourceValue.IsLocked() && !state.LookupInfo.AllowMultiple ? valuesToAssign.FirstOrDefault() : valuesToAssign.ToArray();
                return;
            }

            var values = valuesToAssign.ToArray();

            // For the formatted suffix the result is an emptiness check: true when no values exist
            // or all are null or empty.
            if (string.Equals(state.PathParts.LastOrDefault(), formattedValue, StringComparison.OrdinalIgnoreCase))
            {
                this.Value = values.Length == 0 || values.All(value => value == null || string.IsNullOrEmpty(value.ToString()));
                return;
            }

            // One value is returned as is; several are joined with a comma, e.g. "A,B".
            this.Value = values.Length == 1 ? values[0] : string.Join(mvSeparatorConst, values);
        }

        /// <summary>Gets the look up list.</summary>
        /// <param name="lookupContext">The data holder object.</param>
        /// <returns>
        /// List data.
        /// </returns>
        /// <exception cref="System.Exception">
        /// Lookup list with id '{LookupListId}' not found.
        /// </exception>
        private List GetLookupList(LookupFieldContext lookupContext)
        {
            var lookupInfo = lookupContext.GetLookupInfo();
            // Guid.Parse throws on a malformed list id before any query runs.
            var lookupList = ClientContext.Web.GetListById(Guid.Parse(lookupInfo.LookupListId));

            if (lookupList == null)
            {
                throw new Exception($"Lookup list with id '{lookupInfo.LookupListId}' not found.");
            }

            return lookupList;
        }

        /// <summary>
        /// Gets the base lookup field.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="lookupContext">The data holder object.</param>
        /// <returns>
        /// The list field.
        /// </returns>
        /// <exception cref="System.Exception">Lookuped field '{lookupFieldName}' not found in list.</exception>
        private Field GetBaseLookupField(List list, LookupFieldContext lookupContext)
        {
            var lookupFieldName = this.GetFirstLookupFieldName(lookupContext);
            var lookupField = list.Fields.GetByInternalNameOrTitle(lookupFieldName);

            if (lookupField == null)
            {
                throw new Exception($"Lookuped field '{lookupFieldName}' not found in list .");
            }

            ClientContext.Load(lookupField);
            return lookupField;
        }

        /// <summary>
        /// Gets the list item collection.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="lookupContext">The data holder object.</param>
        /// <returns>
        /// the colleciton of list item collection.
        /// </returns>
        private List<ListItemCollection> GetListItemCollection(List list, LookupFieldContext lookupContext)
        {
            var loopupListItems = new List<ListItemCollection>();
            var lookupValues = lookupContext.GetLookupItems();
            var lookupFieldName = this.GetFirstLookupFieldName(lookupContext);

            // Each lookup item must render as an integer item id; int.Parse throws otherwise. One
            // query per id is queued without running it.
            lookupValues
                .Select(item => item is FieldLookupValue lookupValue ? lookupValue.LookupId : int.Parse(item.ToString()))
                .ToList()
                .ForEach(
                    itemId =>
                    {
                        var camlQueryText = CamlQueries.SimpleItemQuery.QueryText
                            .Replace(CamlQueries.PLACEHOLDER_FIELDS, CamlQueries.BASIC_FIELDS)
                            .Replace(CamlQueries.PLACEHOLDER_VIEW, string.Empty)
                            .Replace(CamlQueries.PLACEHOLDER_ROWLIMIT, 1.ToString())
                            .Replace(CamlQueries.PLACEHOLDER_FIELDREF, lookupFieldName)
                            .Replace(CamlQueries.PLACEHOLDER_INDEX, "<IncludeRootFolder>True</IncludeRootFolder>")
                            .Replace(CamlQueries.PLACEHOLDER_FOLDER, string.Empty)
                            .Replace(CamlQueries.PLACEHOLDER_VALUE, itemId.ToString())
                            .Replace(CamlQueries.PLACEHOLDER_DATATYPE, "Integer");

                        var listItems = list.GetItems(new CamlQuery { ViewXml = camlQueryText });
                        ClientContext.Load(listItems);
                        loopupListItems.Add(listItems);
                    });

            return loopupListItems;
        }

        /// <summary>
        /// Resolves the given key on a placeholder created for the specified field.
        /// </summary>
        /// <param name="key">The placeholder key.</param>
        /// <param name="value">The field value.</param>
        /// <param name="fieldInfo">The field info.</param>
        /// <returns>The resolved value, or the given value if the key has no property.</returns>
        private object ResolveNestedPlaceHolder(string key, object value, FieldInfo fieldInfo)
        {
            var placeHoldersFactory = new FieldsPlaceHoldersFactory(new Dictionary<string, FieldInfo>() { { fieldInfo.InternalName, fieldInfo } });
            var placeHolder = (FieldPlaceHolderContext)placeHoldersFactory.CreatePlaceHolder(key);
            var propInfo = placeHolder.GetFieldProperty();

            if (propInfo != null)
            {
                placeHolder.FieldValue = value;
                return propInfo.GetValue(placeHolder);
            }

            return value;
        }

        /// <summary>
        /// Gets the field info provided by the column data retrievers.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="list">The list.</param>
        /// <returns>The field info.</returns>
        private string GetRetrieverFieldInfo(Field field, List list)
        {
            var retriverProvider = new ColumnDataRetriversProvider();
            retriverProvider.GetRetrivers(ClientContext, new List<string>() { field.InternalName }, new List<string>() { field.TypeAsString }, list.Id);

            return retriverProvider.GetFieldInfo(field.InternalName);
        }

        /// <summary>
        /// Updates the specified 'DataConnectorField' properties.
        /// </summary>
        /// <param name="lookupField">The lookup field.</param>
        private void LoadFieldProperties(Field lookupField)
        {
            var listItemFieldPropertiesProvider =
                    new DataConnectorFieldPropertiesProvider(lookupField.ClientSideComponentProperties);

            // nee to ensure the manually overrided type, the js type is by default SPListDataConnector, until
            // the item is resolved.
            if (listItemFieldPropertiesProvider.IsZenririxDataConnector)
            {
                lookupField.TypeAsString = listItemFieldPropertiesProvider.TypeAsStringProp;
            }
        }

        /// <summary>
        /// Determines whether the specified data holder contains lookup values.
        /// </summary>
        /// <param name="lookupContext">The data holder object.</param>
        private bool HasRawLookupValues(LookupFieldContext lookupContext)
        {
            IEnumerable<object> lookupValues = lookupContext.GetLookupItems();

            bool hasValues = lookupValues != null;

            if (hasValues)
            {
                // Only FieldLookupValue or string items count; any other item type makes the whole
                // set count as having no values.
                hasValues = lookupValues.Count() > 0 && lookupValues.All(v => v is FieldLookupValue || v is string);
            }

            return hasValues;
        }

        /// <summary>
        /// Determines whether the specified raw fields contain a count command.
        /// </summary>
        /// <param name="rawFields">The raw fields.</param>
        private bool CountField(List<string> rawFields)
        {
            var lastSplitter = rawFields.LastOrDefault();
            // Only keys of exactly three parts, such as "MyLookup.ID.Count", are matched.
            return rawFields.Count == 3 && (lastSplitter == countLookupIdComamnd || lastSplitter == countComamnd || string.Equals(lastSplitter, formattedValue, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Gets the keys that remain after the first lookup level.
        /// </summary>
        /// <param name="lookupContext">The data holder object.</param>
        private List<string> GetRemainingKeys(LookupFieldContext lookupContext)
        {
            List<string> fieldNameKeys = lookupContext.GetValueText().Split('.').ToList();

            // Keys with more than two parts return all but the first segment; two-part keys
            // instead rewrite the context key and return an empty list, ending the chain.
            if (fieldNameKeys.Count > 2)
            {
                fieldNameKeys.RemoveAt(0);
                return fieldNameKeys;
            }

            fieldNameKeys.RemoveAt(0);
            lookupContext.SetValueText(string.Join(pathSeparator, fieldNameKeys));

            return new List<string>();
        }

        /// <summary>
        /// Gets the lookup field.
        /// </summary>
        /// <param name="clientContext">The client context.</param>
        /// <param name="items">The items.</param>
        /// <param name="field">The field.</param>
        /// <param name="fieldInfo">The field info of the column data retrievers.</param>
        /// <returns>
        /// the list of field lookup.
        /// </returns>
        private List<string> GetLookupFields(ClientContext clientContext, List<ListItem> items, Field field, string fieldInfo)
        {
            ISPFieldValueConverter converter;
            var spFieldValueFactory = new RawValueConvertersFactory(ConverterTypes.LookupData);
            var spFieldValuesConverters = new List<ISPFieldValueConverter>();

            for (int i = 0; i < items.Count; i++)
            {
                var listItem = items[i];

                // converts values
                var fieldName = field.InternalName;
                object fieldValue;

                // Items lacking the field are skipped, so the result can be shorter than the item
                // list.
                if (listItem.FieldValues.TryGetValue(fieldName, out fieldValue))
                {
                    converter = spFieldValueFactory.GetFieldConverter(field.TypeAsString, fieldName, fieldValue, fieldInfo);
                    spFieldValuesConverters.Add(converter);
                }
            }

            // make only one query to obtain all dependencies
            bool retrieving = false;
            spFieldValuesConverters.ForEach(
                valueConverter =>
                {
                    // Every converter queues its loads, and a single query runs afterwards if any
                    // of them asked for it.
                    retrieving = valueConverter.RetrieveDataFromSharePoint(clientContext) || retrieving;
                });

            if (retrieving)
            {
                clientContext.ExecuteQueryRetry();
            }

            // Empty formatted values are dropped, so empty lookup targets add nothing to the
            // result.
            return spFieldValuesConverters.Select(valueConverter => valueConverter.GetFormattedValue()).Where(value => !string.IsNullOrEmpty(value)).ToList();
        }

        /// <summary>
        /// Gets the raw lookup values.
        /// Not optimized at the moment as lookup values could be simple disguised as multiple multipleLookups.
        /// However, it should be checked if it is a multiple
        /// </summary>
        /// <param name="field">The field.</param>
        private IEnumerable<object> RawLookupValues(object field)
        {
            IEnumerable<object> rawLookupValues = new object[0];

            // Strings are enumerable but kept whole; null yields an empty array.
            if (field is IEnumerable && !(field is string))
            {
                rawLookupValues = ((IEnumerable)field).Cast<object>().ToArray();
            }
            else if (field != null)
            {
                rawLookupValues = new object[] { field };
            }

            return rawLookupValues;
        }

        /// <summary>
        /// Holds the state shared while resolving the lookup values.
        /// </summary>
        private sealed partial class ResolutionState
        {
            public RawValueConvertersFactory ConverterFactory;

            public Field TargetField;

            public string FieldInternalName;

            public LookupFieldPlaceHolder Owner;

            public bool IsLookupPath;

            public List<string> PathParts;

            public LookupFieldContext SourceValue;

            public FieldInfo LookupInfo;

            public Func<string, bool> Predicate;
        }
    }
}
