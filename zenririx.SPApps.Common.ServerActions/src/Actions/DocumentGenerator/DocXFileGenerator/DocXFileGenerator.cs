/*
 * Fills a DOCX or DOTX template from the current web with SharePoint list data.
 * GenerateDocumentAsync loads the template, and DocXTemplater parses it through the shared
 * PlaceholderParser, which collects the placeholder scopes. Those tags are then evaluated for a
 * single item or for a batch of list items, depending on the evaluated data source type. The
 * resulting mapping is adjusted in place: text carrying HTML markers is cleaned and its tag
 * prefixed, and values are localized. Finally the templater writes the values into the document.
 * Every setting comes from the evaluated values dictionary by key, so each key a path reads must
 * be present.
 */
using Microsoft.SharePoint.Client;
using zenririx.CSOM.ColumnDataRetrievers;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Localizers;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.TagProcessors;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.ValuesNormalizers;
using zenririx.SPApps.Common.ServerActions.Common;
using zenririx.SPApps.Common.ServerActions.Common.Utilities;
using zenririx.SPApps.Common.ServerActions.DataManagement;
using zenririx.SPApps.Common.ServerActions.Forms;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerExpressions.FieldsInfo;
using zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts.LoopContext;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts.LoopContext.DataProviders;
using zenririx.SPApps.Common.ServerUtilities;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPApps.Common.ServerUtilities.SiteUtilities;
using zenririx.SPApps.Common.ServerUtilities.Urls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.DocumentGenerator.DocXFileGenerator
{
    public partial class DocXFileGenerator
    {
        private readonly ExecutionContext _executionContext;
        private readonly Microsoft.SharePoint.Client.ClientContext _clientContext = null;
        /// <summary>
        /// Settings read through the indexer, so a missing key throws KeyNotFoundException rather
        /// than yielding null.
        /// </summary>
        private readonly Dictionary<string, ExpressionEvaluationResult> _evaluatedValues;
        private readonly FileDataProvider _fileDataProvider;
        private readonly ListActionDataManager _listDataProvider;
        private readonly ActionsExecutionContextData _contextData;
        private readonly DocXTemplater _docXTemplater;
        /// <summary>
        /// The same instance is given to the templater, which lets GetParserData return what
        /// ProcessDocument found.
        /// </summary>
        private readonly PlaceholderParser _placeholderParser;
        private readonly LocalizersFactory _localizersFactory;
        private readonly FieldsManager _fieldsManager;

        /// <summary>
        /// Matched with IndexOf, which compares strings ordinally and case-sensitively, so an
        /// extension differing from these entries only in case is rejected.
        /// </summary>
        private List<string> _validExtensions = new List<string>() { Constants.FileExtensions.DOCX, Constants.FileExtensions.DOTX };
        /// <summary>
        /// Passed to SetData when the filled document is produced.
        /// </summary>
        private string _tempateLocation = Constants.DOCUMENT_TEMPLATE_LOCATION;

        /// <summary>
        /// All SharePoint access in this class, including file, list and localizer lookups, goes
        /// through the app principal context.
        /// </summary>
        public DocXFileGenerator(ExecutionContext executionContext, ActionsExecutionContextData contextData, Dictionary<string, ExpressionEvaluationResult> evaluatedValues)
        {
            _executionContext = executionContext;
            _clientContext = _executionContext.AppPrincialContext;
            _contextData = contextData;
            _evaluatedValues = evaluatedValues;

            _fileDataProvider = new FileDataProvider(executionContext.AppPrincialContext);
            _listDataProvider = new ListActionDataManager(executionContext.AppPrincialContext);

            _placeholderParser = new PlaceholderParser();
            _docXTemplater = new DocXTemplater(_placeholderParser, executionContext);

            _localizersFactory = new LocalizersFactory(_executionContext.AppPrincialContext);

            _fieldsManager = new FieldsManager();
        }

        public async Task<MemoryStream> GenerateDocumentAsync()
        {
            using (var fileStream = GetDocumentStream())
            {
                // The template is copied into memory so the templater can work on it after the
                // file stream is disposed at the end of the using block.
                var memoryStream = new MemoryStream();
                fileStream.CopyTo(memoryStream);

                var templaterResult = _docXTemplater.ProcessDocument(memoryStream);

                // Parser data exists only after ProcessDocument has run, which is why this call
                // follows it.
                var scopesData = _placeholderParser.GetParserData();

                var mapping = await ProcessValueMappingForList(scopesData);
                // Same reference as mapping: PrepareMapping changes its entries in place, and
                // SetData sees those changes.
                DocXEvaluationResultMapping preparedmapping = mapping;
                await PrepareMapping(preparedmapping);

                var documentResult = _docXTemplater.SetData(templaterResult, preparedmapping, _tempateLocation);

                return documentResult;
            }
        }

        private async Task<DocXEvaluationResultMapping> ProcessValueMappingForList(List<ScopeData> scopesData)
        {
            // A missing or unrecognized value parses to NONE and ends in the default branch, which
            // throws.
            DataSourceType dataSourceType = StringEnum.Parse<DataSourceType>(_evaluatedValues[Constants.DataSourceType].EvaluationResult?.ToString(), DataSourceType.NONE);

            switch (dataSourceType)
            {
                case DataSourceType.DATA_TYPE_SINGLE_ITEM:
                    return await ProcessValueMappingForSingleItem(scopesData);
                case DataSourceType.DATA_TYPE_MULTIPLE_ITMES:
                    return await ProcessValueMappingForListItemsCollection(scopesData);
                default:
                    throw new Exception("data source type is not suported");
            };
        }

        /// <summary>
        /// Makes two passes over the entries. The first strips HTML markers and marks the tag; the
        /// second replaces each value with its localized form. For example, a tag "Notes" whose
        /// string value contains markers ends up as HTML_MARKERS_PREFIX + "Notes" with the markers
        /// removed.
        /// </summary>
        private async Task PrepareMapping(DocXEvaluationResultMapping mapping)
        {
            foreach (var template in mapping.EvaluatedResults)
            {
                if (template.TagValue is string value && PlainMultiLineTextNormilizer.HasHtmlMarkers(value))
                {
                    template.TagValue = PlainMultiLineTextNormilizer.RemoveMarkersFromContent(value);
                    // The case-insensitive check keeps the prefix from being added twice when a
                    // tag already carries it.
                    if (!template.Tag.StartsWith(Constants.HTML_MARKERS_PREFIX, StringComparison.OrdinalIgnoreCase))
                    {
                        template.Tag = Constants.HTML_MARKERS_PREFIX + template.Tag;
                    }
                }
                else if (template.TagValue is IList<object> list)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        var item = list[i];
                        // Only the first pair keyed PROPERTIES_TEXT is examined; both outcomes
                        // break out of the loop, so later pairs are left as they are.
                        if (item is KeyValuePair<string, object> pair && pair.Key.Equals(Constants.PROPERTIES_TEXT, StringComparison.OrdinalIgnoreCase))
                        {
                            var val = pair.Value?.ToString() ?? string.Empty;
                            if (!PlainMultiLineTextNormilizer.HasHtmlMarkers(val))
                                break;
                            var replacedValue = PlainMultiLineTextNormilizer.RemoveMarkersFromContent(val);
                            // KeyValuePair is immutable, so the element is replaced with a new
                            // pair holding the cleaned text.
                            list[i] = new KeyValuePair<string, object>(Constants.PROPERTIES_TEXT, replacedValue);
                            if (!template.Tag.StartsWith(Constants.HTML_MARKERS_PREFIX, StringComparison.OrdinalIgnoreCase))
                            {
                                template.Tag = Constants.HTML_MARKERS_PREFIX + template.Tag;
                            }
                            break;
                        }
                    }
                }
            }

            DocXEvaluationResultMapping localizedmapping = new DocXEvaluationResultMapping();

            // The new list holds the same entry objects as mapping, so writes through either list
            // change the same entries and reach the caller's mapping.
            localizedmapping.EvaluatedResults = new List<DocxEvaluatedResults>(mapping.EvaluatedResults);

            for (int i = 0; i < mapping.EvaluatedResults.Count; i++)
            {
                var value = mapping.EvaluatedResults[i];
                // This is the same object as value. After the next line runs, value.TagValue
                // already holds the localized result that the following type checks inspect.
                var localizedValue = localizedmapping.EvaluatedResults[i];
                localizedValue.TagValue = await GetLocalizedValueAsync(value.TagValue);

                // Strings are tested first because a string is also IEnumerable and would
                // otherwise be split into characters below.
                if (value.TagValue is string)
                {
                    localizedmapping.EvaluatedResults[i].TagValue = value.TagValue;
                }
                else if (value.TagValue is IEnumerable values)
                {
                    var listExpression = new List<object>();
                    foreach (var valuee in values)
                    {
                        // Nested mappings are prepared recursively in place and are left out of
                        // the rebuilt list.
                        if (valuee is DocXEvaluationResultMapping result)
                        {
                            await PrepareMapping(result);
                            continue;
                        }
                        listExpression.Add(await GetLocalizedValueAsync(valuee));
                        // Assigned only inside the loop, so an empty enumeration, or one holding
                        // only nested mappings, leaves TagValue unchanged. The loop keeps
                        // enumerating the original collection held in values.
                        localizedmapping.EvaluatedResults[i].TagValue = listExpression;
                    }
                }
            }
        }

        private async Task<object> GetLocalizedValueAsync(object value)
        {
            // The factory picks a localizer for the value; when it returns null, the value passes
            // through unchanged.
            var localizer = await _localizersFactory.GetLocalizerAsync(value);
            return localizer != null ? localizer.Localize() : value;
        }

        private Stream GetDocumentStream()
        {
            try
            {
                var location = _evaluatedValues[Constants.DOCUMENT_LOCATION].EvaluationResult?.ToString();

                if (!UrlsHelper.IsServerRelativeUrl(location))
                {
                    // Absolute URLs are reduced to server-relative form so they can be compared
                    // with the web URL below.
                    location = UrlUtility.GetRelativeUrl(location);
                }

                var relativeWebUrl = UrlUtility.GetRelativeUrl(_executionContext.WebUrl);

                // The trailing slash is trimmed and added back so the match stops at a path
                // boundary. For example, web "/sites/hr" gives "/sites/hr/", which rejects
                // "/sites/hr2/Docs/t.docx".
                if (!location.StartsWith(relativeWebUrl.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception(Constants.Errors.SHOULD_BE_IN_SAME_WEB);
                }

                var extension = Path.GetExtension(location);
                if (string.IsNullOrEmpty(extension) || _validExtensions.IndexOf(extension) == -1)
                {
                    throw new Exception(Constants.Errors.NOT_SUPPORTED_FILE_EXTENSION + string.Join(", ", _validExtensions.ToArray()) + Constants.Errors.PLEASE_PROVIDE_VALID_FILE);
                }

                return _fileDataProvider.LoadFileStream(location);
            }
            catch (Exception ex)
            {
                // Every failure while locating or opening the template, including the checks
                // above, is rethrown with the original exception as the inner exception.
                throw new Exception(Constants.Errors.TEMPLATE_TOBE_OPEN, ex);
            }
        }

        /// <summary>
        /// Loads the list named LIST_NAME from the web given by LIST_LOCATION, with Id and Fields
        /// requested because both are read afterward.
        /// </summary>
        private async Task<List> GetListAsync()
        {
            var webUrl = _evaluatedValues[Constants.LIST_LOCATION].EvaluationResult?.ToString();

            var loopList = await _listDataProvider.LoadListAsync(
                webUrl,
                Constants.Definitions.LIST_NAME,
                new Expression<Func<List, object>>[]
                {
                    x => x.Id,
                    x => x.Fields
                }, false);

            return loopList;
        }

        private void SetContentTypeName(ListItem item)
        {
            var fieldValues = item.FieldValues;
            // CSOM throws when an unloaded property is read, so an empty name is used unless Name
            // was loaded.
            var contentTypeName = item.ContentType.IsPropertyAvailable(Constants.CONTENT_TYPE_NAME_PROPERTY) ? item.ContentType.Name : string.Empty;
            fieldValues[Constants.CONTENT_TYPE_FIELD] = contentTypeName;
        }

        /// <summary>
        /// Loads the list and its fields and builds CAML from the query expression plus an optional
        /// view. It then fetches the items in batches into LoopData and evaluates the template tags
        /// once against the whole collection, with no current item.
        /// </summary>
        private async Task<DocXEvaluationResultMapping> ProcessValueMappingForListItemsCollection(List<ScopeData> scopesData)
        {
            var loopList = await GetListAsync();

            var fieldsList = loopList.Fields.ToList();

            var fieldsForExpressions = _fieldsManager.PrepareFields(fieldsList);

            var placeHoldersProvider = GetPlaceHoldersProvider(fieldsForExpressions);

            // The item list starts empty and is filled by the batch loader's ProcessItems handler
            // below.
            LoopData loopData = new LoopData
            {
                LoopList = loopList,
                LoopListFields = fieldsForExpressions,
                LoopListItems = new List<ListItem>(),
                LoopListInfo = new LoopListInfo
                {
                    LoopListType = LoopListType.List
                },
                PlaceHoldersContextsProvider = placeHoldersProvider,
                ColumnDataRetriversProvider = new ColumnDataRetriversProvider()
            };

            var query = _evaluatedValues[Constants.Lists.QUERY_EXPRESSION].EvaluationResult?.ToString();

            var viewLocation = _evaluatedValues[Constants.Lists.VIEW_LOCATION].EvaluationResult?.ToString();

            var viewQuery = string.Empty;
            if (!string.IsNullOrEmpty(viewLocation))
            {
                // The view's CAML is fetched only when a view location is given; otherwise ViewXml
                // stays empty.
                viewQuery = await GetCamlViewAsync(loopList, viewLocation);
            }

            var camlQuerys = new CAMLProvider(new CamlModel
            {
                Query = query,
                ViewXml = viewQuery
            })
            .GetMultipleConfigCamlXml(_clientContext);

            var itemsParams = new BatchListItemsParameters
            {
                Xml = camlQuerys,
                ListId = loopList.Id
            };

            var loopLoggerData = new LoopLoggerData
            {
                TenantId = _executionContext.TenantId,
                WebUrl = _executionContext.WebUrl,
                ListIdentifier = _evaluatedValues[Constants.Lists.LIST_LOCATION].EvaluationResult?.ToString(),
                Expression = Constants.Lists.QUERY_EXPRESSION
            };

            LoopListItemsBatchValueLoader listValuesLoader = new LoopListItemsBatchValueLoader(_clientContext, itemsParams, new LoopLogger(loopLoggerData));
            // The handler is attached before GetAndProcessValues so that each batch delivered by
            // the loader is appended, in delivery order.
            listValuesLoader.ProcessItems += (ListItemCollection items) =>
            {
                loopData.LoopListItems.AddRange(items.ToList());
            };
            listValuesLoader.GetAndProcessValues();


            // Item is null here: expressions resolve through loopData rather than a single current
            // item.
            var templateMapping = await EvaluateMappingForListItemCollection(loopList, null, scopesData, loopData);

            return templateMapping;
        }

        /// <summary>
        /// Fields are prepared again from loopList, so both callers can pass just the list. With a
        /// null item, the field values provider is built from null.
        /// </summary>
        private async Task<DocXEvaluationResultMapping> EvaluateMappingForListItemCollection(List loopList, ListItem item, List<ScopeData> scopesData, LoopData loopData)
        {
            var fields = loopList.Fields.ToList();
            var fieldsForExpressions = _fieldsManager.PrepareFields(fields);

            var placeHoldersProvider = GetPlaceHoldersProvider(fieldsForExpressions);

            var expressionModel = new DocXEvaluatePlaceholderModel
            {
                ListId = loopList.Id,
                Item = item,
                Fields = fieldsForExpressions,
                WebUrl = _executionContext.WebUrl,
                TenantId = _executionContext.TenantId,
                ColumnDataRetriversProvider = new ColumnDataRetriversProvider(),
                PlaceHoldersProvider = placeHoldersProvider,
                FieldValuesProvider = new ListItemValuesProvider(item),
                LoopData = loopData,
                OriginalData = scopesData
            };

            // Each scope contributes its FullTag, in parser order, as the expression to evaluate.
            List<string> expressions = expressionModel.OriginalData.Select(x => x.FullTag).ToList();

            var expressionsData = new ExpressionsData
            {
                PlaceHoldersProvider = expressionModel.PlaceHoldersProvider,
                Expressions = expressions
            };

            var valuesManager = new DocXExpressionValuesManager(expressionsData, expressionModel, _contextData);

            // Data source values must be built before evaluation, which uses them to produce the
            // mapping.
            await valuesManager.BuildDataSourceValuesForListItemAsync(_clientContext);

            var mapping = valuesManager.EvaluateForTemplateListItem(_clientContext);

            return mapping;
        }

        private PlaceHoldersContextsProvider GetPlaceHoldersProvider(List<Field> fields)
        {
            // Keyed by field internal name; ToDictionary throws ArgumentException if two fields
            // share an internal name.
            var placeHoldersFactory = new FieldsPlaceHoldersFactory(fields.ToDictionary(x => x.InternalName, FieldsInfoProvider.CreateFromSPField));
            return new PlaceHoldersContextsProvider(placeHoldersFactory, zenririx.Common.ServiceData.Calculations.CalculatedExpression.ExpressionAcceleratorType.DocumentGeneration);
        }
    }
}
