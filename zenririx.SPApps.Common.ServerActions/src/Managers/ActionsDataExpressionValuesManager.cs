/*
 * Builds the data sources that server-side expressions are evaluated against, and evaluates action
 * expressions, step conditions and loop arrays for a SharePoint list item. For an item,
 * BuildDataSourceValuesForListItemAsync creates a converter for each writable field's current
 * value, and for its original value when the provider returns any. It runs all of their data
 * preparation in one batched query and stores the converted strings, together with the execution
 * context, as an entry in the inherited data source. BuildDataSourceValuesForList adds an
 * item-less entry instead. PreparePlaceholdersDataAsync only visits entries already added to that
 * data source, so a builder runs before expressions are evaluated. ExecuteSetConvertersAsync and
 * BuildConvertersAsync pass evaluated results through converters of a chosen converter type.
 */
using Microsoft.SharePoint.Client;
using zenririx.CSOM.ColumnDataRetrievers;
using zenririx.CSOM.Normalizers;
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPApps.Common.ServerActions.Models;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation;
using zenririx.SPApps.Common.ServerUtilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Managers
{
    public class ActionsDataExpressionValuesManager : ExpressionValuesManager
    {
        private readonly ColumnDataRetriversProvider columnDataRetrieversProvider;
        private readonly ActionsExecutionContextData contextData;
        private readonly EvaluatePlaceholderModel model;

        /// <summary>
        /// Tenant, web, list and solution ids go to the base class; the model is kept for its field
        /// values provider, field list and item.
        /// </summary>
        public ActionsDataExpressionValuesManager(ExpressionsData expressionData, EvaluatePlaceholderModel model, ActionsExecutionContextData contextData)
            : base(expressionData, model.TenantId, model.WebUrl, model.ListId, model.SolutionId)
        {
            this.columnDataRetrieversProvider = model.ColumnDataRetriversProvider;
            this.contextData = contextData;
            this.model = model;
        }

        private ColumnDataRetriversProvider GetColumnDataRetriersProvider()
        {
            return this.columnDataRetrieversProvider;
        }

        public ActionsExecutionContextData ContextData
        {
            get
            {
                return this.contextData;
            }
        }

        public async Task BuildDataSourceValuesForListItemAsync(ClientContext context)
        {
            var fieldValues = this.model.FieldValuesProvider.GetFieldValues();
            // Original values are derived from the current values just fetched.
            var originalFieldValues = this.model.FieldValuesProvider.GetOriginalFieldValues(fieldValues);
            // Read-only fields are left out. This deferred sequence is enumerated again by the
            // loop and by the field-info dictionary below.
            var fields = this.model.Fields.Where(it => !it.ReadOnlyField);
            var fieldNames = fields.Select(it => it.InternalName).ToList();
            // Both name lists hold the same internal names of the writable fields.
            var originalFieldNames = fields.Select(it => it.InternalName).ToList();
            var listItemIdAsString = this.model.Item.Id.ToString();

            // The provider is loaded for these names first; the loop then asks the same provider
            // for each field's info.
            this.GetColumnDataRetriersProvider().GetRetrivers(context, fieldNames, originalFieldNames, this.model.ListId);

            var convertersDictionary = new Dictionary<string, Dictionary<string, ISPFieldValueConverter>>();
            // No client context is given to this factory, unlike the one in BuildConvertersAsync.
            var converterFactory = new RawValueConvertersFactory(ConverterTypes.None);

            foreach (var field in fields)
            {
                var fieldTypeAsString = field.TypeAsString;
                var fieldValueConverter = converterFactory.GetFieldConverter(fieldTypeAsString, field.InternalName, fieldValues[field.InternalName], this.GetColumnDataRetriersProvider().GetFieldInfo(field.InternalName));
                ISPFieldValueConverter originalFieldValueConverter = null;
                // Original converters are built only when the provider returned some original
                // values; then every field gets one.
                if (originalFieldValues.Any())
                {
                    var originalItemValue = originalFieldValues[field.InternalName];
                    originalFieldValueConverter = converterFactory.GetFieldConverter(fieldTypeAsString, field.InternalName, originalItemValue, this.GetColumnDataRetriersProvider().GetFieldInfo(field.InternalName));
                }

                // With internal name "Title" and item id 12 the key is "Title_12".
                var key = $"{field.InternalName}_{this.model.Item.Id}";

                //Some fields (like dependent fields) may get processed several times, dictionary supports the latest result, ContainsKey check will be used, and key will be updated
                if (convertersDictionary.ContainsKey(key))
                {
                    var valuesConvertersList = this.dictionaryKeyValue(fieldValueConverter, originalFieldValueConverter);
                    convertersDictionary[key] = valuesConvertersList;
                }
                else
                {
                    var valuesConvertersList = this.dictionaryKeyValue(fieldValueConverter, originalFieldValueConverter);
                    convertersDictionary.Add(key, valuesConvertersList);
                }
            }

            // Every converter's retrievers run here, batched into at most one query, before any
            // Convert call below.
            await PrepareDataSourceData(context,convertersDictionary);

            var fieldValuesDictionary = this.model.FieldValuesProvider.GetFieldValues();
            var addtnData = fields;
            // Maps each writable field's internal name to its column info from the provider.
            var additionallInfo = addtnData.ToDictionary(it => it.InternalName, it => this.GetColumnDataRetriersProvider().GetFieldInfo(it.InternalName));

            Dictionary<string, string> originalValuesDictionary = new Dictionary<string, string>();

            // Entries whose key ends with the item id; FieldNameOfKey strips the "_{id}" suffix
            // back off.
            var keys = convertersDictionary.Where(it => it.Key.EndsWith(listItemIdAsString));

            // Each field name maps to its current-value converter's output; an output that is not
            // a string becomes null.
            var resultsDict = keys.ToDictionary(it => FieldNameOfKey(it.Key, listItemIdAsString), it => it.Value["value"])
                .ToDictionary(it => it.Key, it => it.Value.Convert() as string);

            // Either every entry has an "original" converter or none does, since one check decides
            // this for all fields, so indexing "original" below does not miss.
            if (keys.Any(it => it.Value.ContainsKey("original")))
            {
                var originalResultsDict = keys.ToDictionary(it => FieldNameOfKey(it.Key, listItemIdAsString), it => it.Value["original"])
                        .ToDictionary(it => it.Key, it => it.Value.Convert() as string);


                originalValuesDictionary = originalResultsDict;
            }

            var sharedData = new Dictionary<string, object>();
            // Expressions find the execution context under the type name
            // "ActionsExecutionContextData", a Loop under "contextData".
            sharedData.Add($"{nameof(ActionsExecutionContextData)}", this.ContextData);
            sharedData.Add(ExpressionsExecutionConstants.CONTEXT_DATA_KEY, this.ContextData);
            // VersionsUsed is true only when the values come from a list item version provider.
            var dataExpressionModel = new ExpressionDataSource
            {
                ItemId = this.model.Item.Id,
                TenantId = this.TenantId,
                WebUrl = this.WebUrl,
                SolutionId = this.SolutionId,
                ListId = this.ListId,
                FieldValues = resultsDict,
                OriginalFieldValues = originalValuesDictionary,
                AdditionalFieldInfo = additionallInfo,
                ItemRelatedData = new Dictionary<string, object>() { { "ListId", this.ListId.ToString() } },
                SharedData = sharedData,
                VersionsUsed = this.model.FieldValuesProvider is ListItemVersionValuesProvider,
                SupportExternalResourceLoading = true
            };

            // dataSource is inherited; PreparePlaceholdersDataAsync and evaluation work over its
            // entries.
            dataSource.Add(dataExpressionModel);
        }


        /// <summary>
        /// The field's internal name in a "{InternalName}_{ItemId}" key: the placeholders look the
        /// item's values up by internal name.
        /// </summary>
        private static string FieldNameOfKey(string key, string itemId)
        {
            // For key "Title_12" and itemId "12": 8 - 2 - 1 = 5 characters, giving "Title".
            return key.Substring(0, key.Length - itemId.Length - 1);
        }

        public void BuildDataSourceValuesForList()
        {
            // A list-level entry: item id 0, no field values and an empty ListId string, with the
            // same two context-data keys as the item entry.
            var dataExpressionModel = new ExpressionDataSource
            {
                ItemId = 0,
                TenantId = this.TenantId,
                WebUrl = this.WebUrl,
                SolutionId = this.SolutionId,
                ListId = this.ListId,
                FieldValues = new Dictionary<string, string>(),
                OriginalFieldValues = new Dictionary<string, string>(),
                AdditionalFieldInfo = new Dictionary<string, string>(),
                ItemRelatedData = new Dictionary<string, object>() { { "ListId", string.Empty } },
                SharedData = new Dictionary<string, object>() { { $"{nameof(ActionsExecutionContextData)}", this.ContextData }, { ExpressionsExecutionConstants.CONTEXT_DATA_KEY, this.ContextData } },
                VersionsUsed = this.model.FieldValuesProvider is ListItemVersionValuesProvider,
                SupportExternalResourceLoading = true
            };

            dataSource.Add(dataExpressionModel);
        }

        public async Task PreparePlaceholdersDataAsync(ClientContext context, List<Expression> expressions)
        {
            // Each expression prepares against each data source entry; any one asking for server
            // data sets the flag.
            bool executeQuery = false;
            dataSource.ForEach(it =>
            {
                expressions.ForEach(exp =>
                {
                    if (exp.PrepareDataForEvaluation(context, it))
                    {
                        executeQuery = true;
                    }
                });
            }
            );

            if (executeQuery)
            {
                // A single round trip serves all expressions, and the base data preparation runs
                // only after it.
                await context.ExecuteQueryRetryAsync();

                this.PreparePlaceholdersData(context);
            }
        }

        public async Task<List<FieldValue>> ExecuteSetConvertersAsync(SetConvertersConfiguration configuration)
        {
            var fieldValues = new List<FieldValue>();
            var rawValues = new List<FieldRawValue>();

            foreach (var pair in configuration.ValuesResults)
            {
                // Result keys have the form "FieldsData.{InternalName}", e.g. "FieldsData.Title";
                // results that match no configured field are skipped.
                var field = configuration.Fields.FirstOrDefault(it => "FieldsData." + it.InternalName == pair.Key);
                if (field != null)
                {
                    rawValues.Add(new FieldRawValue() { Field = field, Value = pair.Value.EvaluationResult });

                    // The FieldValue holds the same result object, so setting EvaluationResult
                    // below changes what this list returns.
                    fieldValues.Add(new FieldValue() { Field = field, Value = pair.Value });
                }
            }

            var converters = await BuildConvertersAsync(
                rawValues,
                configuration.ConverterType,
                configuration.ListId,
                configuration.Context);

            foreach (var fieldValue in fieldValues)
            {
                // Fields without a matching converter keep their evaluated result unchanged.
                var valueConverter = converters.Where(it => it.Field.InternalName == fieldValue.Field.InternalName).FirstOrDefault();
                if (valueConverter != null)
                {
                    fieldValue.Value.EvaluationResult = valueConverter.ValueConverter.Convert() as string;
                }
            }

            return fieldValues;
        }

        public async Task<List<FieldConverter>> BuildConvertersAsync(
            List<FieldRawValue> rawValues,
            ConverterTypes converterType,
            Guid listId,
            ClientContext context)
        {
            var fieldValueConvertersResults = new List<FieldConverter>();
            // Unlike the item data source path, the converter type and client context are passed
            // to the factory here.
            var converterFactory = new RawValueConvertersFactory(converterType, context);
            var retrieversFactory = new ColumnDataRetrieversFactory();

            var fields = rawValues.Select(it => it.Field);

            // The same internal names are passed as both the current and the original field names.
            this.GetColumnDataRetriersProvider()
                .GetRetrivers(
                    context,
                    fields.Select(it => it.InternalName).ToList(),
                    fields.Select(it => it.InternalName).ToList(),
                    listId);

            foreach (var fieldRawValue in rawValues)
            {
                var field = fieldRawValue.Field;
                var value = fieldRawValue.Value;

                var fieldValueConverter = converterFactory.GetFieldConverter(
                    field.TypeAsString,
                    field.InternalName,
                    value,
                    this.GetColumnDataRetriersProvider().GetFieldInfo(field.InternalName));

                fieldValueConvertersResults.Add(
                    new FieldConverter()
                    {
                        Field = field,
                        ValueConverter = fieldValueConverter,
                    });
            }

            // A PrepareData exception is swallowed; that converter is still used for conversion in
            // ExecuteSetConvertersAsync.
            var queryNeeded = false;
            foreach (var pair in fieldValueConvertersResults)
            {
                try
                {
                    var prepareResult = pair.ValueConverter.PrepareData(context);
                    if (prepareResult)
                    {
                        queryNeeded = true;
                    }
                }
                catch (Exception)
                {
                    // ignore
                }
            }

            if (queryNeeded)
            {
                // One query serves every converter that asked for server data.
                await context.ExecuteQueryRetryAsync();
            }

            return fieldValueConvertersResults;
        }

        /// <summary>
        /// Inner dictionary for one field: "value" always holds the current-value converter, and
        /// "original" is added only when an original converter exists.
        /// </summary>
        private Dictionary<string, ISPFieldValueConverter> dictionaryKeyValue(ISPFieldValueConverter fieldValueConverter, ISPFieldValueConverter originalFieldValueConverter)
        {
            Dictionary<string, ISPFieldValueConverter> valuesConvertersList = new Dictionary<string, ISPFieldValueConverter>();
            valuesConvertersList.Add("value", fieldValueConverter);
            if (originalFieldValueConverter != null)
            {
                valuesConvertersList.Add("original", originalFieldValueConverter);
            }
            return valuesConvertersList;
        }

        private async Task PrepareDataSourceData(ClientContext context, Dictionary<string, Dictionary<string, ISPFieldValueConverter>> dataSourceData)
        {
            //We need to execute retriever methods of field converters
            var queryNeeded = false;

            // Every entry of each inner dictionary is prepared. Exceptions are swallowed
            // so that one failing converter does not stop the others.
            dataSourceData.ToList().ForEach(pair =>
            {
                foreach (var converter in pair.Value.Values)
                {
                    try
                    {
                        var prepareResult = converter.PrepareData(context);
                        if (prepareResult)
                        {
                            queryNeeded = true;
                        }
                    }
                    catch (Exception)
                    {
                        // ignore
                    }
                }
            });

            if (queryNeeded)
            {
                // Runs only when at least one converter asked for data, so preparation that needs
                // nothing costs no round trip.
                await context.ExecuteQueryRetryAsync();
            }
        }

        public async Task<EvaluationActionResults> EvaluateActionExpressionsForListItemAsync(
            ClientContext context,
            ListItem item,
            List<string> expressionsAsStrings)
        {
            var actionResults = new EvaluationActionResults();
            // Each call replaces the inherited expression list, so only these strings are prepared
            // and evaluated.
            this.expressions = expressionsAsStrings.ToList().Select(it => this.CreateExpression(it)).ToList();

            await this.PreparePlaceholdersDataAsync(context, this.expressions);

            // A null item evaluates with id 0, the id BuildDataSourceValuesForList gives its
            // entry.
            var itemId = item != null ? item.Id : 0;

            actionResults.Item = item;
            // The base evaluation runs the expressions against the entry for this item id.
            var results = this.EvaluateForListItem(itemId);

            actionResults.ExpressionsEvaluationResults = results;

            return actionResults;
        }

        /// <summary>
        /// Evaluates a step's condition for the item: the step runs when every result is valid.
        /// </summary>
        public async Task<bool> EvaluateConditionForListItemAsync(ClientContext context, ListItem item, string condition)
        {
            var results = await this.EvaluateActionExpressionsForListItemAsync(context, item, new List<string> { condition });
            // All on an empty result list returns true, so a condition with no results lets the
            // step run.
            return results.ExpressionsEvaluationResults.All(this.evaluateConditionResult);
        }

        /// <summary>
        /// Evaluates the array a loop iterates over for the item; null when nothing was evaluated.
        /// </summary>
        public async Task<object> EvaluateLoopForeachArrayForListItemAsync(ClientContext context, ListItem item, string iteratingArray)
        {
            var results = await this.EvaluateActionExpressionsForListItemAsync(context, item, new List<string> { iteratingArray });
            // The loop uses only the first expression's result.
            return results.ExpressionsEvaluationResults.FirstOrDefault()?.EvaluationResult;
        }

        /// <summary>
        /// A result counts as false only when it came from an expression and its text is non-blank
        /// but not "true": "False" and "yes" give false, while blank text or a result not evaluated
        /// with an expression gives true.
        /// </summary>
        private bool evaluateConditionResult(ExpressionEvaluationResult val)
        {
            var isValid = true;
            if (val.EvaluatedWithExpression)
            {
                var stringValue = Convert.ToString(val.EvaluationResult, CultureInfo.InvariantCulture);
                if (!string.IsNullOrWhiteSpace(stringValue))
                {
                    var parsedValue = false;
                    // bool.TryParse ignores case, so "TRUE" passes; on failure parsedValue stays
                    // false.
                    bool.TryParse(stringValue, out parsedValue);
                    isValid = parsedValue;
                }
            }

            return isValid;
        }
        private Expression CreateExpression(string it)
        {
            // Expressions read field values through the inherited placeholders provider.
            return new Expression(new ExpressionModel(it), placeHoldersProvider);
        }
    }
}
