/*
 * Fills an .xlsx template stored in SharePoint with list data and returns the finished workbook as
 * a stream. GenerateExcelAsync loads the template through LoadTemplate and copies it into a
 * MemoryStream. For each worksheet, an ExcelWorksheetTemplater collects the tags, and the
 * evaluated data source type chooses either the single-item path or the multi-item batch path.
 * Both paths load the list through GetDataListAsync and finish in GetEvaluationResultAsync, which
 * also sets _valueTypeHints, the shared state read back when the sheet's placeholders are
 * replaced. Afterwards formulas are recalculated, the workbook is saved, in-cell pictures are
 * written into the same stream, and the stream is rewound.
 */
using ClosedXML.Excel;
using DocumentFormat.OpenXml;
using Microsoft.SharePoint.Client;
using zenririx.CSOM.ColumnDataRetrievers;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.TagProcessors;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator;
using zenririx.SPApps.Common.ServerActions.Common;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts.LoopContext.DataProviders;
using zenririx.SPApps.Common.ServerUtilities;
using zenririx.SPApps.Common.ServerUtilities.Http;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPApps.Common.ServerUtilities.Urls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    public partial class ExcelFileGenerator
    {
        private readonly ExecutionContext executionContext;
        private readonly ClientContext context;
        private readonly Dictionary<string, ExpressionEvaluationResult> evaluatedValues;
        private readonly FileDataProvider fileDataProvider;
        private readonly ListActionDataManager listManager;
        private readonly ActionsExecutionContextData contextData;
        private readonly FieldsManager fieldsManager;
        private readonly ExcelValueTypeResolver valueTypeResolver;
        /// <summary>
        /// Overwritten by every GetEvaluationResultAsync call, so it holds only the hints of the
        /// worksheet evaluated last; GenerateExcelAsync reads it right after each evaluation.
        /// </summary>
        private IDictionary<string, ExcelValueTypeHint> _valueTypeHints;

        /// <summary>
        /// Checked with Array.IndexOf, which compares case-sensitively, so a template ending in
        /// ".XLSX" is rejected.
        /// </summary>
        private string[] supportedFilesTypes = new string[] { ".xlsx" };

        /// <summary>
        /// Every later lookup in evaluatedValues uses the dictionary indexer, so a missing key such
        /// as Consts.Template or Consts.DataSourceType throws KeyNotFoundException when generation
        /// runs, not here.
        /// </summary>
        public ExcelFileGenerator(ExecutionContext executionContext, ActionsExecutionContextData contextData,
            Dictionary<string, ExpressionEvaluationResult> evaluatedValues)
        {
            this.executionContext = executionContext;
            context = executionContext.AppPrincialContext;
            this.contextData = contextData;
            this.evaluatedValues = evaluatedValues;
            fileDataProvider = new FileDataProvider(executionContext.AppPrincialContext);
            listManager = new ListActionDataManager(executionContext.AppPrincialContext);
            fieldsManager = new FieldsManager();
            valueTypeResolver = new ExcelValueTypeResolver();
        }

        /// <summary>
        /// The returned stream is not disposed here; the caller owns it and receives it positioned
        /// at 0.
        /// </summary>
        public async Task<MemoryStream> GenerateExcelAsync()
        {
            using var templateStream = LoadTemplate();

            // Not wrapped in using because it is the return value; the workbook opened on it saves
            // back into it.
            var memoryStream = new MemoryStream();
            templateStream.CopyTo(memoryStream);

            using var workbook = new XLWorkbook(memoryStream);
            var inCellPictures = new List<ExcelInCellPicture>();

            foreach (var worksheet in workbook.Worksheets)
            {
                // AssignTagsToPlaceholders has to run before TagsInWorksheet is read, because the
                // tag list passed to the evaluation comes from it.
                var excelTemplater = new ExcelWorksheetTemplater(worksheet, executionContext);
                excelTemplater.AssignTagsToPlaceholders();

                // The data source type is parsed again for each worksheet and defaults to NONE, so
                // a null or unknown value throws on the first sheet. The list and its items are
                // also reloaded for every sheet.
                DocXEvaluationResultMapping evaluationResultMapping =
                    await (StringEnum.Parse<ExcelDataSourceType>(evaluatedValues[Consts.DataSourceType]
                        .EvaluationResult
                        ?.ToString(), ExcelDataSourceType.NONE) switch
                    {
                        ExcelDataSourceType.DATA_TYPE_SINGLE_ITEM => GetEvaluationResultForSingleItemAsync(excelTemplater
                            .TagsInWorksheet),
                        ExcelDataSourceType.DATA_TYPE_MULTIPLE_ITMES => GetEvaluationResultsForMuliItemsAsync(
                            excelTemplater.TagsInWorksheet),
                        _ => throw new Exception("Chosen data source type executions is missing.")
                    });

                // _valueTypeHints was just set inside the awaited evaluation above, so this call
                // sees the hints for this sheet's tags.
                excelTemplater.ReplacePlaceholdersWithData(evaluationResultMapping, _valueTypeHints);
                inCellPictures.AddRange(excelTemplater.InCellPictures);
            }

            // Refresh all the worksheets in the workbook that have formulas in them
            workbook.RecalculateAllFormulas();

            // Set that Excel does a full calculation when the file is opened
            workbook.ForceFullCalculation = true;

            // All recalculated formulas will be used the next time the file is opened
            workbook.CalculationOnSave = true;

            // The order matters: Save writes the package into memoryStream first, the picture
            // writer then works on that saved content, and only after that is the stream rewound.
            workbook.CalculateMode = XLCalculateMode.Auto;
            workbook.Save();
            ExcelInCellPictureWriter.Write(memoryStream, inCellPictures);
            memoryStream.Position = 0;
            return memoryStream;
        }

        /// <summary>
        /// Any failure, including the validation errors below, is rethrown as one generic exception
        /// that keeps the cause as its inner exception.
        /// </summary>
        private Stream LoadTemplate()
        {
            try
            {
                string fileRelativeUrl = evaluatedValues[Consts.Template].EvaluationResult?.ToString();

                // Absolute URLs are reduced to server-relative form so they can be compared with
                // the web's relative URL.
                if (!UrlsHelper.IsServerRelativeUrl(fileRelativeUrl))
                {
                    fileRelativeUrl = UrlUtility.GetRelativeUrl(fileRelativeUrl);
                }

                string webRelativeUrl = UrlUtility.GetRelativeUrl(executionContext.WebUrl);

                // The template must sit under the current web. For the web "/sites/a", the prefix
                // is "/sites/a/", so "/sites/a/Docs/t.xlsx" passes while "/sites/ab/t.xlsx" fails.
                // The added slash stops a sibling site that shares the prefix from matching.
                if (!fileRelativeUrl.StartsWith(webRelativeUrl.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception("Add different website support");
                }

                var extenstion = Path.GetExtension(fileRelativeUrl);

                // Path.GetExtension includes the leading dot, which is why the supported list
                // holds ".xlsx" rather than "xlsx".
                if (string.IsNullOrEmpty(extenstion) || Array.IndexOf(supportedFilesTypes, extenstion) == -1)
                {
                    throw new Exception("File extensions must be set. Supported flies types are "
                        + $"{string.Join(", ", supportedFilesTypes.ToArray())}." +
                        $" You can generate a document template by downloading a pptx file for other extensions supoort use DOCX templater, for Excel use XLSX or XLSM.");
                }

                return fileDataProvider.LoadFileStream(fileRelativeUrl);
            }
            catch (Exception ex)
            {
                throw new Exception("Error with reading excel template.", ex);
            }
        }

        /// <summary>
        /// The data source value is treated as a list ID. Id and Fields are loaded here so later
        /// code can read list.Fields without another query.
        /// </summary>
        private async Task<List> GetDataListAsync()
        {
            string listIdentifier = evaluatedValues[Consts.DataSource].EvaluationResult?.ToString();

            var list = await listManager.LoadListAsync(listIdentifier,
                ListIdentifierType.ID,
                new System.Linq.Expressions.Expression<Func<List, object>>[]
                {
                    l => l.Id,
                    l => l.Fields
                },
                false);

            return list;
        }

        /// <summary>
        /// Needs two round trips: one loads every view of the list, the other loads the chosen
        /// view's XML. When no view matches, it returns an empty string instead of throwing.
        /// </summary>
        private async Task<string> GetViewXmlAsync(List list, string viewIdentifier)
        {
            context.Load(list.Views);
            await context.ExecuteQueryRetryAsync();

            View view = default;

            // An identifier that ends with the GUID closing bracket is parsed as a GUID and matched
            // against the view ID; any other identifier is matched against the view
            // title, ignoring case.
            if (!string.IsNullOrEmpty(viewIdentifier) && viewIdentifier.EndsWith(Consts.GUID_Bracket_END,
                StringComparison.OrdinalIgnoreCase))
            {
                // An identifier that ends like a GUID but does not parse gives null, with no
                // fallback to a title match.
                view = Guid.TryParse(viewIdentifier, out var viewId)
                    ? list.Views.FirstOrDefault(v => v.Id == viewId)
                    : null;
            }
            else
            {
                view = list.Views.FirstOrDefault(v => v.Title.Equals(viewIdentifier,
                    StringComparison.OrdinalIgnoreCase));
            }

            if (view is not null)
            {
                context.Load(view, v => v.ListViewXml);
                await context.ExecuteQueryRetryAsync();

                return view.ListViewXml;
            }

            return string.Empty;
        }

        /// <summary>
        /// Placeholders are keyed by field InternalName; ToDictionary throws if two fields share an
        /// internal name.
        /// </summary>
        private PlaceHoldersContextsProvider GetPlaceholderContextsProvider(List<Field> fields)
        {
            var placeholdersProvider = new PlaceHoldersContextsProvider(new FieldsPlaceHoldersFactory(
                fields.ToDictionary(f => f.InternalName, f => FieldsInitializer.GetField(f))),
                zenririx.Common.ServiceData.Calculations.CalculatedExpression.ExpressionAcceleratorType.GenerateExcel);

            return placeholdersProvider;
        }

        /// <summary>
        /// No loop data is passed on, so the tags are evaluated against this one item's values.
        /// </summary>
        private async Task<DocXEvaluationResultMapping> GetEvaluationResultForSingleItemAsync(List<ScopeData> scopes)
        {
            var list = await GetDataListAsync();
            var listItem = await GetFirstListItemInViewAsync(list);
            return await GetEvaluationResultAsync(list, listItem, scopes);
        }

        /// <summary>
        /// The items are not loaded directly: LoopListItems starts empty and is filled by the batch
        /// loader through its ProcessItems event.
        /// </summary>
        private async Task<DocXEvaluationResultMapping> GetEvaluationResultsForMuliItemsAsync(List<ScopeData> scopes)
        {
            var list = await GetDataListAsync();

            var fields = list.Fields.ToList();
            var finalFields = fieldsManager.PrepareFields(fields);

            var placeholderProvider = GetPlaceholderContextsProvider(finalFields);

            LoopData loopData = new LoopData()
            {
                LoopList = list,
                LoopListFields = finalFields,
                LoopListItems = new List<ListItem>(),
                LoopListInfo = new LoopListInfo() { LoopListType = LoopListType.List },
                PlaceHoldersContextsProvider = placeholderProvider,
                ColumnDataRetriversProvider = new ColumnDataRetriversProvider(),
            };

            var camlQuery = evaluatedValues[Consts.CamlQuery].EvaluationResult?.ToString();
            var viewIdentifier = evaluatedValues[Consts.ViewIdentifier].EvaluationResult?.ToString();

            var viewXml = string.Empty;

            // Without a view identifier, the empty viewXml means the CAML is built from the
            // configured query alone.
            if (!string.IsNullOrEmpty(viewIdentifier))
            {
                viewXml = await GetViewXmlAsync(list, viewIdentifier);
            }


            // Combines the configured CAML query with the view XML into the XML that the batch
            // loader uses to fetch items.
            var xml = new CAMLProvider(new CamlModel()
            {
                Query = camlQuery,
                ViewXml = viewXml
            }).GetMultipleConfigCamlXml(context);

            var batchParameters = new BatchListItemsParameters()
            {
                Xml = xml,
                ListId = list.Id
            };

            var loopLoggerData = new LoopLoggerData()
            {
                TenantId = executionContext.TenantId,
                WebUrl = executionContext.WebUrl,
                ListIdentifier = evaluatedValues[Consts.LoopIdentifyByValue].EvaluationResult?.ToString(),
                Expression = LoopExpressionType.BaseBatch
            };

            var baseBatch = new LoopListItemsBatchValueLoader(context,
                batchParameters,
                new LoopLogger(loopLoggerData));

            // The handler must be attached before GetAndProcessValues runs, otherwise loaded
            // batches would never reach loopData.
            baseBatch.ProcessItems += items => loopData.SaveListItemCollection(items);

            baseBatch.GetAndProcessValues();

            // The item is passed as default (null) because in this path the values come from
            // loopData instead of a single item.
            return await GetEvaluationResultAsync(list, default, scopes, loopData);
        }

        /// <summary>
        /// Field preparation, type-hint resolution and the placeholder provider are all rebuilt
        /// from list.Fields on each call, so the result depends only on the list and the scopes
        /// passed in.
        /// </summary>
        private async Task<DocXEvaluationResultMapping> GetEvaluationResultAsync(List list, ListItem listItem,
            List<ScopeData> scopes, LoopData loopData = default)
        {
            var templateFields = list.Fields.ToList();
            var targetFields = fieldsManager.PrepareFields(templateFields);

            _valueTypeHints = valueTypeResolver.Resolve(scopes, targetFields);

            var placeholdersProvider = GetPlaceholderContextsProvider(targetFields);

            var templateData = new DocXEvaluatePlaceholderModel()
            {
                ListId = list.Id,
                Item = listItem,
                Fields = targetFields,
                WebUrl = executionContext.WebUrl,
                TenantId = executionContext.TenantId,
                ColumnDataRetriversProvider = new ColumnDataRetriversProvider(),
                PlaceHoldersProvider = placeholdersProvider,
                FieldValuesProvider = new ListItemValuesProvider(listItem),
                LoopData = loopData,
                OriginalData = scopes
            };

            // One expression per scope, taken from its Param and kept in scope order.
            var expressions = templateData.OriginalData.Select(s => s.Param).ToList();

            var data = new ExpressionsData()
            {
                PlaceHoldersProvider = templateData.PlaceHoldersProvider,
                Expressions = expressions
            };

            var evaluationData = new DocXExpressionValuesManager(data, templateData, contextData);
            // The data source values must be built before EvaluateForTemplateListItem runs, since
            // the evaluation reads the values this call gathers.
            await evaluationData.BuildDataSourceValuesForListItemAsync(context);
            var evaluationResult = evaluationData.EvaluateForTemplateListItem(context);
            return evaluationResult;
        }
    }
}
