/*
 * Turns each item of a loop list into an ExpressionDataSource and evaluates the loop's expression
 * against each one. BuildDataSourceValuesForListItem walks the items in order. For each item it
 * picks a value converter per field, where a custom normalizer type can replace the factory's
 * choice, then runs the context's pending query and adds a data source of normalized values to the
 * inherited dataSource collection. EvaluateForListItems prepares placeholder data through the base
 * class and collects one result per item in the same order. The loop fields, items, normalizers
 * and column retriever provider are taken from the model once and shared by every item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using zenririx.CSOM.ColumnDataRetrievers;
using zenririx.CSOM.Normalizers;
using zenririx.SPApps.Common.ServerActions.AdditionalData;
using zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts.LoopContext;
using Field = Microsoft.SharePoint.Client.Field;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerExpressions.ActionsStorages;
namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator
{
    public class LoopExpressionValuesManager : ExpressionValuesManager
    {
        LoopParentExpressionContextData loopParentExpressionContext;
        List<Field> loopFields;
        List<ListItem> loopListItems;
        Dictionary<string, Type> customNormalizers;
        ActionsExecutionContextData contextData;
        ColumnDataRetriversProvider columnDataRetriversProvider;
        /// <summary>
        /// The loop list's id is passed as the base list id, so ListId in every data source and
        /// retriever call below refers to the loop list.
        /// </summary>
        public LoopExpressionValuesManager(ExpressionsData expressionData, LoopEvaluatePlaceholderModel model,
            ActionsExecutionContextData contextData) :
            base(expressionData, model.TenantId, model.WebUrl, model.LoopData.LoopList.Id, model.SolutionId)
        {
            this.loopFields = model.LoopData.LoopListFields;
            this.loopListItems = model.LoopData.LoopListItems;
            this.loopParentExpressionContext = model.LoopParentExpressionContextData;
            this.contextData = contextData;
            this.customNormalizers = model.CustomNormalizers;
            this.columnDataRetriversProvider = model.LoopData.ColumnDataRetriversProvider;
        }

        private LoopParentExpressionContextData GetLoopParentExpressionContext()
        {
            return loopParentExpressionContext;
        }

        private List<Field> GetLoopFields()
        {
            return loopFields;
        }

        private void SetLoopFields(List<Field> value)
        {
            loopFields = value;
        }

        private List<ListItem> GetLoopListItems()
        {
            return loopListItems;
        }

        private Dictionary<string, Type> GetCustomNormalizers()
        {
            return customNormalizers;
        }

        private void SetCustomNormalizers(Dictionary<string, Type> value)
        {
            customNormalizers = value;
        }

        /// <summary>
        /// Handed to every data source under the "contextData" key of its SharedData.
        /// </summary>
        public ActionsExecutionContextData ContextData
        {
            get { return this.contextData; }
        }

        private ColumnDataRetriversProvider GetColumnDataRetriversProvider()
        {
            return columnDataRetriversProvider;
        }

        private void SetColumnDataRetriversProvider(ColumnDataRetriversProvider value)
        {
            columnDataRetriversProvider = value;
        }

        public void BuildDataSourceValuesForListItem(Microsoft.SharePoint.Client.ClientContext context)
        {


            // Converters keyed by "{InternalName}_{ItemId}", each holding one "value" entry. The
            // map is not cleared between items, so it grows across the loop, and each item later
            // picks out its own entries by the id suffix.
            Dictionary<string, Dictionary<string, ISPFieldValueConverter>> listItemsFieldsConverters = new Dictionary<string, Dictionary<string, ISPFieldValueConverter>>();
            RawValueConvertersFactory factory = new RawValueConvertersFactory();

            for (int i = 0; i < GetLoopListItems().Count; i++)
            {
                var listItemValuesProvider = new ListItemValuesProvider(GetLoopListItems()[i]);
                var fieldOriginalValues = listItemValuesProvider.GetFieldValues(); // Values of all fields in the current ListItem
                listItemValuesProvider.GetOriginalFieldValues(fieldOriginalValues);

                // The version field is left out here and again for AdditionalFieldInfo, so neither
                // FieldValues nor AdditionalFieldInfo carries it.
                var ToUpdateFields = GetLoopFields()
                    .Where(field => field.InternalName != ServerReference.ListItemVersionFieldRetriever.VERSION_FIELD_INTERNAL_NAME);
                var ColumnNames = ToUpdateFields.Select(x => x.InternalName).ToList();
                // Names and type strings share positions, so entry n of both lists describes the
                // same field. The retriever provider gets them once per item, before GetFieldInfo
                // is asked for each field.
                var ColumnsFieldOptions = ToUpdateFields.Select(x => x.TypeAsString).ToList();
                //Retrivers
                GetColumnDataRetriversProvider().GetRetrivers(context, ColumnNames, ColumnsFieldOptions, this.ListId);


                foreach (Field field in ToUpdateFields)
                {
                    var columnFieldInfo = GetColumnDataRetriversProvider().GetFieldInfo(field.InternalName);
                    // The raw value read from the item feeds both the factory converter and any
                    // custom normalizer.
                    var columnValue = fieldOriginalValues[field.InternalName];
                    var converterName = field.TypeAsString;
                    ISPFieldValueConverter converter = factory.GetFieldConverter(converterName, field.InternalName, columnValue, columnFieldInfo);
                    Dictionary<string, ISPFieldValueConverter> fieldsConverters = null;



                    Type type;
                    // A custom normalizer applies only when the map has an entry for the field's
                    // type string and the value isn't null, because the constructor is chosen by
                    // the value's runtime type.
                    if (this.GetCustomNormalizers() != null && this.GetCustomNormalizers().TryGetValue(converterName, out type) && columnValue != null)
                    {
                        // Looks for a constructor taking the value and the field by their runtime
                        // types. If there is none, the factory converter stays in use.
                        var ctor = type.GetConstructor(new Type[] { columnValue.GetType(), field.GetType() });
                        if (ctor != null)
                        {
                            converter = (ISPFieldValueConverter)ctor.Invoke(new object[] { columnValue, field });
                        }
                    }


                    // For example, field "Title" on item 7 gives "Title_7". Both branches store
                    // the same single-entry map. The ContainsKey check keeps a repeated key from
                    // throwing in Add, and the later converter wins.
                    string key = String.Format("{0}_{1}", field.InternalName, GetLoopListItems()[i].Id);
                    if (listItemsFieldsConverters.ContainsKey(key))
                    {
                        fieldsConverters = new Dictionary<string, ISPFieldValueConverter>() {
                        {"value",converter}
                    };
                        listItemsFieldsConverters[key] = fieldsConverters;
                    }
                    else
                    {
                        fieldsConverters = new Dictionary<string, ISPFieldValueConverter>() {
                        {"value",converter}
                    };
                        listItemsFieldsConverters.Add(key, fieldsConverters);
                    }
                }
                // Runs the context's pending query whenever the converter map holds any entry.
                // After the first field of the first item, that is every time.
                ReadListItemNormalizedDataByFieldProviders(context, listItemsFieldsConverters);
                var fieldNormalizedValues = listItemValuesProvider.GetFieldValues();


                var fieldsAdditionalInfo = GetLoopFields().Where(field => field.InternalName != ServerReference.ListItemVersionFieldRetriever.VERSION_FIELD_INTERNAL_NAME);
                var itemId = GetLoopListItems()[i].Id.ToString();
                // FieldValues keeps this item's keys by the "_" + id suffix and strips it. With id
                // "7", "Title_7" has length 7, so Substring(0, 7 - 1 - 1) gives "Title". A "_7"
                // suffix does not match "Title_17". Each value is the converter's normalized text.
                // AdditionalFieldInfo uses ToDictionary, which throws on two loop fields with one
                // internal name. ItemIndex is zero-based, so the third of five items gets 2 and 5.
                dataSource.Add(new ExpressionDataSource()
                {
                    ItemId = GetLoopListItems()[i].Id,
                    TenantId = TenantId,
                    WebUrl = WebUrl,
                    SolutionId = SolutionId,
                    ListId = ListId,
                    FieldValues = listItemsFieldsConverters.Where(item => item.Key.EndsWith("_" + itemId)).ToDictionary(x => x.Key.Substring(0, x.Key.Length - itemId.Length - 1), x => x.Value).ToDictionary(x => x.Key, x => x.Value["value"].GetNormalizedValue()),
                    OriginalFieldValues = new Dictionary<string, string>(),
                    AdditionalFieldInfo = fieldsAdditionalInfo
                                            .ToDictionary(field => field.InternalName, field => GetColumnFieldInfo(field)),
                    ItemRelatedData = new Dictionary<string, object>() { { Literals.ItemRelatedOptions.ListId, this.ListId } },
                    SharedData = new Dictionary<string, object>() { { "contextData", ContextData } },
                    VersionsUsed = false,
                    CustomNormalizers = GetCustomNormalizers(),
                    LoopParentExpressionContextData = GetLoopParentExpressionContext(),
                    ItemIndex = i,
                    ItemsCount = GetLoopListItems().Count
                });
            }
        }
        /// <summary>
        /// Calls the base PreparePlaceholdersData before any per-item evaluation. Results follow
        /// the loop item order, and First() throws if the base returns no result for an item. Only
        /// the flag and the value are copied into each loop result.
        /// </summary>
        public List<LoopExpressionEvaluationResult> EvaluateForListItems(Microsoft.SharePoint.Client.ClientContext context)
        {
            PreparePlaceholdersData(context);
            List<LoopExpressionEvaluationResult> result = new List<LoopExpressionEvaluationResult>();
            foreach (var listItem in GetLoopListItems())
            {
                var expressionEvaluationResult = this.EvaluateForListItem(listItem.Id).First();
                result.Add(new LoopExpressionEvaluationResult()
                {
                    EvaluatedWithExpression = expressionEvaluationResult.EvaluatedWithExpression,
                    EvaluationResult = expressionEvaluationResult.EvaluationResult
                });
            }
            return result;
        }
        private void ReadListItemNormalizedDataByFieldProviders(ClientContext context, Dictionary<string, Dictionary<string, ISPFieldValueConverter>> fieldsConverters)
        {
            // The flag is set once per converter entry, so the query runs whenever the map is
            // non-empty and is skipped only for an empty map.
            var anyFieldDataProviderUseUserServices = false;
            fieldsConverters.Select(columnConverters => columnConverters.Value).ToList().ForEach(columnConverter =>
            {
                anyFieldDataProviderUseUserServices = true;
            });
            if (anyFieldDataProviderUseUserServices)
            {
                context.ExecuteQueryRetry();
            }
        }

        /// <summary>
        /// Same lookup the build loop uses, here to fill AdditionalFieldInfo from the retrievers
        /// loaded for the current item.
        /// </summary>
        private string GetColumnFieldInfo(Field field)
        {
            var columnFieldInfo = GetColumnDataRetriversProvider().GetFieldInfo(field.InternalName);
            return columnFieldInfo;
        }

    }
}
