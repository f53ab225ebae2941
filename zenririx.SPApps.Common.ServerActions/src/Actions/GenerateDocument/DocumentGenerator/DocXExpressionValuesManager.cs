/*
 * Evaluates template placeholder expressions for one SharePoint list item when generating a DocX
 * document. BuildDataSourceValuesForListItemAsync converts the item's field values through
 * converters or custom normalizers, batches their server loads into one query and appends an
 * ExpressionDataSource to the inherited data source list. EvaluateForTemplateListItem then reads
 * back the data source whose ItemId matches the item and evaluates each inherited expression
 * against it. It pairs the results with the scopes in OriginalData by position to build a
 * DocXEvaluationResultMapping. NormalizeResult recursively turns loop results into nested
 * mappings.
 */
using zenririx.CSOM;
using zenririx.CSOM.ColumnDataRetrievers;
using zenririx.CSOM.Normalizers;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.TagProcessors;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.ValuesNormalizers;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerUtilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.SharePoint.Client;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator
{
    public class DocXExpressionValuesManager : ExpressionValuesManager
    {
        private readonly DocXEvaluatePlaceholderModel model;
        private readonly ListItem item;
        /// <summary>
        /// Scopes in template order. EvaluateForTemplateListItem and
        /// GenerateFriendlyExpressionResult index into this list by position, so its order has to
        /// match the order of the evaluated expressions.
        /// </summary>
        private readonly List<ScopeData> originalData;
        private readonly ColumnDataRetriversProvider columnDataRetriversProvider;
        private readonly ActionsExecutionContextData contextData;

        /// <summary>
        /// Forwards the tenant, web, list and solution ids from the model to the base class, which
        /// exposes them as TenantId, WebUrl, ListId and SolutionId when the data source is built.
        /// The item and the original scope data are read from the model here.
        /// </summary>
        public DocXExpressionValuesManager(ExpressionsData expressionData, DocXEvaluatePlaceholderModel model, ActionsExecutionContextData contextData)
            : base(expressionData, model.TenantId, model.WebUrl, model.ListId, model.SolutionId)
        {
            this.columnDataRetriversProvider = model.ColumnDataRetriversProvider;
            this.model = model;
            this.item = Model.Item;
            this.originalData = this.Model.OriginalData;
            this.contextData = contextData;
        }

        private DocXEvaluatePlaceholderModel Model => this.model;
        private ListItem Item => this.item;
        private List<ScopeData> OriginalData => this.originalData;
        protected ColumnDataRetriversProvider ColumnDataRetriversProvider => this.columnDataRetriversProvider;

        public ActionsExecutionContextData ContextData => this.contextData;

        /// <summary>
        /// Calls PrepareData on every non-null converter so each can queue its loads on the
        /// context, then sends them in a single ExecuteQueryRetryAsync round trip. The flag becomes
        /// true as soon as the dictionary has any entry, even if all its converters are null. An
        /// empty dictionary skips the query.
        /// </summary>
        private async Task RetrieveFieldData(Microsoft.SharePoint.Client.ClientContext context, Dictionary<string, Dictionary<string, ISPFieldValueConverter>> ConvertersDict)
        {
            bool isAnyDataRetrievalRequired = false;
            ConvertersDict.Select(c => c.Value).ToList().ForEach(c => 
            {
                c.Values.ToList().ForEach(converter => converter?.PrepareData(context));
                if (!isAnyDataRetrievalRequired)
                {
                    isAnyDataRetrievalRequired = true;
                }
            });

            if (isAnyDataRetrievalRequired)
            {
                await context.ExecuteQueryRetryAsync();
            }
        }

        /// <summary>
        /// When the model has no item, the id is 0 and the data source gets no field values.
        /// AdditionalFieldInfo then keeps the field type names, and the ListId entry is empty.
        /// Otherwise field values are converted, and AdditionalFieldInfo is replaced with per-field
        /// info from the column data retrievers.
        /// </summary>
        public async Task BuildDataSourceValuesForListItemAsync(Microsoft.SharePoint.Client.ClientContext context)
        {
            var itemId = this.Model.Item != null ? this.Model.Item.Id : 0;
            var fieldValues = new Dictionary<string, string>();

            var fields = this.Model.Fields.ToDictionary(f => f.InternalName, f => f.TypeAsString);

            // Field types whose converter is swapped for a normalizer. The same map is also passed
            // on in the data source as CustomNormalizers.
            var customNormalizers = new Dictionary<string, System.Type>()
            {
                { nameof(SupportedFieldTypes.Note), typeof(PlainMultiLineTextNormilizer) },
                { nameof(SupportedFieldTypes.DateTime), typeof(DateTimeNormilizer) }
            };

            if (itemId != 0)
            {
                var ConvertersDict = new Dictionary<string, Dictionary<string, ISPFieldValueConverter>>();

                var fieldValueConverterFactory = new RawValueConvertersFactory(ConverterTypes.Default);

                // The source values decide which fields are processed: only fields with an entry
                // here get a converter.
                var sourceFieldValues = this.Model.FieldValuesProvider.GetFieldValues();
                this.Model.FieldValuesProvider.GetOriginalFieldValues(sourceFieldValues);

                var relevantFields = this.Model.Fields.Where(f => sourceFieldValues.ContainsKey(f.InternalName));
                var lookupFieldServerRelativeUrls = relevantFields.Select(f => f.InternalName).ToList();
                var ownerEmail = relevantFields.Select(f => f.Title).ToList();
                // The retrievers are loaded for the relevant fields here, before GetFieldInfo is
                // asked for each field below.
                this.ColumnDataRetriversProvider.GetRetrivers(context, lookupFieldServerRelativeUrls, ownerEmail, this.Model.ListId);
                
                foreach (var field in relevantFields)
                {
                    var fieldInfo = this.ColumnDataRetriversProvider.GetFieldInfo(field.InternalName);
                    var value = sourceFieldValues[field.InternalName];

                    var fieldtype = field.TypeAsString;
                    var fieldValueConverter = fieldValueConverterFactory.GetFieldConverter(fieldtype, field.InternalName, value, fieldInfo);

                    // A normalizer replaces the factory converter only when the value is non-null
                    // and the normalizer type has a public constructor accepting the runtime value
                    // type and the field's runtime type. Otherwise the factory converter stays.
                    if (customNormalizers.TryGetValue(fieldtype, out var normalizertype) && value != null)
                    {
                        var normalizerCtor = normalizertype.GetConstructor(new[] { value.GetType(), (field.GetType()) });
                        if (normalizerCtor != null)
                        {
                            fieldValueConverter = (ISPFieldValueConverter)normalizerCtor.Invoke(new object[] { value, field });
                        }
                    }

                    // The key holds the internal name and the item id, for example field Title on
                    // item 5 gives "Title:5:". The name is recovered later by splitting on ':'.
                    var scopesPrefix = string.Format("{0}:{1}:", field.InternalName, itemId);

                    // Both branches store a fresh one-entry dictionary, so a repeated key keeps
                    // only the last field's converter.
                    if (ConvertersDict.ContainsKey(scopesPrefix))
                    {
                        var curDict = new Dictionary<string, ISPFieldValueConverter>()
                        {
                            { @"",fieldValueConverter}
                        };
                        ConvertersDict[scopesPrefix] = curDict;
                    }
                    else
                    {
                        var curDict = new Dictionary<string, ISPFieldValueConverter>()
                        {
                            { @"",fieldValueConverter}
                        };
                        ConvertersDict.Add(scopesPrefix, curDict);
                    }
                }
                
                // Converter data has to be loaded on the server before Convert is called below.
                await this.RetrieveFieldData(context, ConvertersDict);

                var fieldValues2 = this.Model.FieldValuesProvider.GetFieldValues();
                var evaluatedFields = this.Model.Fields.Where(f => fieldValues2.ContainsKey(f.InternalName));
                var itemIdStr = itemId.ToString();

                // Every key here was built from itemId, so the Contains filter keeps them all.
                // Each converter is taken back from its inner dictionary and converted to a
                // string, giving null when the converter or its result is null. For example,
                // "Title:5:" becomes key "Title" with the converted text.
                fieldValues = ConvertersDict
                    .Where(p => p.Key.Contains(itemIdStr))
                    .ToDictionary(p => p.Key, p => p.Value.Where(c => c.Key == string.Empty).Select(c => c.Value).FirstOrDefault())
                    .ToDictionary(p => p.Key.Split(':')[0], p => p.Value?.Convert()?.ToString());
                // AdditionalFieldInfo now holds retriever field info instead of the type name, but
                // only for fields present in a second GetFieldValues call.
                fields = evaluatedFields.ToDictionary(f => f.InternalName, f => this.GetFieldInfo(f));
            }

            var dataSource = new ExpressionDataSource()
            {
                ItemId = itemId,
                TenantId = this.TenantId,
                WebUrl = this.WebUrl,
                SolutionId = this.SolutionId,
                ListId = this.ListId,
                FieldValues = fieldValues,
                OriginalFieldValues = new Dictionary<string, string>(),
                AdditionalFieldInfo = fields,

                ItemRelatedData = new Dictionary<string, object>() { { Literals.ItemRelatedOptions.ListId, itemId != 0 ? this.ListId.ToString() : string.Empty } },
                SharedData = new Dictionary<string, object>() { { Literals.ValuesManager.ContextData, this.ContextData } },
                LoopData = this.Model.LoopData,
                CustomNormalizers = customNormalizers,
                VersionsUsed = false
            };

            // Appends to the inherited data source list; EvaluateForTemplateListItem finds this
            // entry by ItemId.
            this.dataSource.Add(dataSource);
        }

        /// <summary>
        /// Result i is paired with the i-th scope of OriginalData, so evaluated results are
        /// expected to be at least as many as the scopes and in the same order. Results that are
        /// neither ExpressionEvaluationResult nor string are not added, so every expression is
        /// expected to yield one of these two.
        /// </summary>
        public DocXEvaluationResultMapping EvaluateForTemplateListItem(Microsoft.SharePoint.Client.ClientContext context)
        {
            // Base preparation runs before evaluation. dataSourceToUpdate is null when no data
            // source has the item's id, which is 0 without an item.
            base.PreparePlaceholdersData(context);
            int itemIdScope = this.Item != null ? this.Item.Id : 0;
            var evaluatedResults = new List<ExpressionEvaluationResult>();

            var dataSourceToUpdate = this.dataSource.FirstOrDefault(d => d.ItemId == itemIdScope);
            int scopeIndex = 0;
            this.expressions.ForEach(e =>
            {
                object evaluationResult = e.EvaluateExpression(dataSourceToUpdate);
                if (evaluationResult is ExpressionEvaluationResult)
                {
                    var resultToEvaluate = (ExpressionEvaluationResult)evaluationResult;
                    evaluatedResults.Add(resultToEvaluate);
                }
                else if (evaluationResult is string)
                {
                    // Plain string results are wrapped so every entry exposes EvaluationResult.
                    var resultToEvaluate = new RawExpressionEvaluationResult();
                    resultToEvaluate.EvaluationResult = (string)evaluationResult;
                    evaluatedResults.Add(resultToEvaluate);
                }

                scopeIndex++;
            });
            var resultMapping = new DocXEvaluationResultMapping();

            var scopes = this.OriginalData.Select(d => d.Scope).ToList();
            for (int i=0; i < scopes.Count; i++)
            {
                var scope = scopes[i];
                var key = scope;
                object value = NormalizeResult(evaluatedResults[i].EvaluationResult);
                resultMapping.EvaluatedResults.Add(new DocxEvaluatedResults { Tag = key, TagValue = value });
            }

            return resultMapping;
        }

        /// <summary>
        /// Strings are tested first because a string is also IEnumerable and would otherwise be
        /// split into characters. Any other enumerable becomes a new List&lt;object&gt;. In it, a
        /// loop result whose value is enumerable turns into a nested DocXEvaluationResultMapping,
        /// with each entry normalized recursively. A non-enumerable loop value is added as is, and
        /// other items are copied unchanged. Non-enumerable values are returned untouched.
        /// </summary>
        private object NormalizeResult(object value)
        {
            if (value is string)
            {
                return value;
            }
            else if (value is System.Collections.IEnumerable)
            {
                var evaluatedListValues = new List<object>();
                var curEnum = ((System.Collections.IEnumerable)value).GetEnumerator();
                while (curEnum.MoveNext())
                {
                    var curEnumValue = curEnum.Current;
                    if (curEnumValue is LoopExpressionEvaluationResult)
                    {
                        var loopExrData = ((ExpressionEvaluationResult)curEnumValue).EvaluationResult;
                        if (loopExrData is System.Collections.IEnumerable)
                        {
                            var mappingData = new DocXEvaluationResultMapping();
                            var loopData = ((System.Collections.IEnumerable)loopExrData).GetEnumerator();
                            while (loopData.MoveNext())
                            {
                                // Loop data entries must be KeyValuePair<string, object> of tag
                                // and value; any other entry type throws InvalidCastException.
                                var scopesAndExpressionResultsLoopData = (KeyValuePair<string, object>)loopData.Current;
                                var value2 = NormalizeResult(scopesAndExpressionResultsLoopData.Value);
                                mappingData.EvaluatedResults.Add(new DocxEvaluatedResults { Tag = scopesAndExpressionResultsLoopData.Key, TagValue = value2 });
                            }
                            evaluatedListValues.Add(mappingData);
                        }
                        else
                        {
                            evaluatedListValues.Add(loopExrData);
                        }
                    }
                    else
                    {
                        evaluatedListValues.Add(curEnumValue);
                    }
                }

                return evaluatedListValues;
            }
            else
            {
                return value;
            }
            
        }

        /// <summary>
        /// Builds an error text for the placeholder at scopeIndex, chosen by the tag the scope key
        /// starts with. Matching is case-insensitive and the first match wins. The text is prefixed
        /// with the Message tag string. If no tag matches, the text is just the exception message.
        /// </summary>
        private string GenerateFriendlyExpressionResult(int scopeIndex, Exception e)
        {
            var key = this.OriginalData.Select(d => d.Scope).ToList()[scopeIndex];
            var originalPlaceholder = this.OriginalData.Select(d => d.CurrentInnerTag).ToList()[scopeIndex];
            var msg = e.Message ?? string.Empty;
            string result = msg;

            var valueTag = StringEnum.GetStringValue(SupportedTags.Value);
            var expressionTag = StringEnum.GetStringValue(SupportedTags.Expression);
            var loopTag = StringEnum.GetStringValue(SupportedTags.Loop);
            var ifTag = StringEnum.GetStringValue(SupportedTags.If);

            var imageTag = StringEnum.GetStringValue(SupportedTags.Image);
            var linkTag = StringEnum.GetStringValue(SupportedTags.Link);

            if (key.StartsWith(valueTag, StringComparison.OrdinalIgnoreCase) ||
                key.StartsWith(expressionTag, StringComparison.OrdinalIgnoreCase))
            {
                result = originalPlaceholder + "<p>" + msg;
            }
            else if (key.StartsWith(loopTag, StringComparison.OrdinalIgnoreCase))
            {
                string server = string.Empty;
                // Parameters sit between the first '(' and the last ')'. Without a ')', the length
                // is negative and Substring throws ArgumentOutOfRangeException.
                int indexStart = originalPlaceholder.IndexOf('(') + 1;   //+1 means after this.   
                int indexEnd = originalPlaceholder.LastIndexOf(')');

                // For example, parameters "abc;#x" split to "abc" and "x", giving "server param:
                // abc". A first parameter of "0" adds nothing.
                string[] parms = originalPlaceholder.Substring(indexStart, indexEnd - indexStart)?.Split(new string[] { ";#" }, StringSplitOptions.RemoveEmptyEntries);

                if (parms != null && parms.Length > 0)
                {
                    server = parms[0] != string.Empty && parms[0] != "0" ? "server param: " + parms[0] : string.Empty;
                }

                result = "<table><tr><td>"
                     + server + "<br/>"
                     + msg;
            }
            else if (key.StartsWith(ifTag, StringComparison.OrdinalIgnoreCase))
            {
                // A leading "/#IF" or "#IF" in the placeholder is replaced with "#" followed by
                // the If tag string before the message is appended.
                string longTag = "#" + StringEnum.GetStringValue(SupportedTags.If);
                string tag = originalPlaceholder;
                if (originalPlaceholder.IndexOf("/#") == 0)
                {
                    tag = originalPlaceholder.Replace("/#IF", longTag);
                }
                else if (originalPlaceholder.StartsWith("#IF", StringComparison.OrdinalIgnoreCase))
                {
                    tag = originalPlaceholder.Replace("#IF", longTag);
                }
                result = tag + "<p>" + msg;
            }
            else if (key.StartsWith(imageTag, StringComparison.OrdinalIgnoreCase))
            {
                // The attribute list between the first '{' and the last '}' is kept. A missing '}'
                // gives a negative length, and Substring throws.
                int indexStart = originalPlaceholder.IndexOf('{') + 1;   //+1 means after this.   
                int indexEnd = originalPlaceholder.LastIndexOf('}');
                string tagAttList = originalPlaceholder.Substring(indexStart, indexEnd - indexStart);

                result = "#Image{" + tagAttList + "<br/>"
                    + msg;
            }
            else if (key.StartsWith(linkTag, StringComparison.OrdinalIgnoreCase))
            {
                int indexStart = originalPlaceholder.IndexOf('{') + 1;   //+1 means after this.   
                int indexEnd = originalPlaceholder.LastIndexOf('}');
                string tagAttList = originalPlaceholder.Substring(indexStart, indexEnd - indexStart);

                result = "#Link{" + tagAttList + "<br/>"
                    + msg;
            }

            return StringEnum.GetStringValue(SupportedTags.Message)
                + result;
        }

        /// <summary>
        /// Depends on GetRetrivers having loaded the retrievers for this field first.
        /// </summary>
        private string GetFieldInfo(Microsoft.SharePoint.Client.Field field)
        {
            return this.ColumnDataRetriversProvider.GetFieldInfo(field.InternalName);
        }
    }

    /// <summary>
    /// Pairs a template tag with its value: a string, a List&lt;object&gt; from NormalizeResult
    /// that may hold nested mappings, or any other evaluated object.
    /// </summary>
    public class DocxEvaluatedResults
    {
        private string _tag;
        public string Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }
        private object _tagValue;
        public object TagValue
        {
            get { return _tagValue; }
            set { _tagValue = value; }
        }
    }
}
