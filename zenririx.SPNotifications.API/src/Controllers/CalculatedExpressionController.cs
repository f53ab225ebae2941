/*
 * Exposes HTTP endpoints for calculated expressions: saving an expression configuration, checking
 * it for loops, listing the placeholders available at design time, and test-evaluating an
 * expression against a SharePoint list item. The configuration endpoints create an
 * ExpressionsConfigurationManager from the configuration Id, a fresh UnitOfWork and the inherited
 * QueueManager. Test evaluation runs in a fixed order. It opens a client context from the tenant
 * and web URL, loads and prepares the list fields, and resolves the field placeholders in the
 * expression code. It then fills current and original field values, repeats data preparation with
 * ExecuteQueryRetry until nothing is pending, and evaluates. No state is shared between requests
 * except what the base class provides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Web.Http.Cors;

using Microsoft.SharePoint.Client;

using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.API.Configuration;
using zenririx.Common.Queue;
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;
using zenririx.SPApps.Common.CamlQuery.CAML;
using zenririx.SPApps.Common.CamlQuery.Filters;
using zenririx.SPApps.Common.CamlQuery.Common;
using zenririx.CSOM.Normalizers;
using zenririx.CSOM.Normalizers.Normalizers;
using zenririx.SPNotifications.API.Storage.QueryModels;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders;
using zenririx.SPApps.Common.ServerExpressions.FieldsInfo;
using zenririx.SPApps.Common.ServerExpressions.Executors;
using zenririx.Common.SPAccessProvider.ContextProviders.Contexts;
using zenririx.SPNotifications.Common.Expressions.Contexts;
using zenririx.SPApps.Common.ServerUtilities.Extensions;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.CSOM.DataProviders;
using zenririx.SPNotifications.Common.Expressions.PlaceHolders;
using zenririx.SPApps.Common.ServerAPI;
using zenririx.Common.SPAccessProvider.ContextProviders;
using zenririx.Common.SPAccessProvider;
using zenririx.SPNotifications.API.Logger;
using zenririx.SPApps.Common.ServerExpressions.Executors.Loggers;
using zenririx.SPApps.Common.ServerExpressions.Modifiers;
using zenririx.SPApps.Common.ServerUtilities;

namespace zenririx.SPNotifications.API.Controllers
{
    /// <summary>
    /// Accepts cross-origin calls from any origin, with any header and any HTTP method.
    /// </summary>
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class CalculatedExpressionController : CalculationsController
    {
        [HttpPost]
        [Route("api/expressions/configuration")]
        public IHttpActionResult AddOrUpdateConfiguration([FromBody] CalculatedExpressionConfigurationModel configuration)
        {
            // The unit of work lives only for this request and is disposed after Create returns.
            using (UnitOfWork unitOfWork = new UnitOfWork())
            {

                ExpressionsConfigurationManager configurationManager = new ExpressionsConfigurationManager(configuration.Id, unitOfWork, QueueManager);

                // The delete-side manager comes from the base class and is handed to Create
                // together with the configuration.
                IConfigurationManager configurationManagerForDelete = GetManagerForDelete(configuration, unitOfWork);

                configurationManager.Create(configuration, configurationManagerForDelete);
                return Ok();
            }
        }

        [HttpPost]
        [Route("api/expressions/verifyloops")]
        public IHttpActionResult VerifyLoops([FromBody] CalculatedExpressionConfigurationModel configuration)
        {
            using (UnitOfWork unitOfWork = new UnitOfWork())
            {
                var configurationManager = new ExpressionsConfigurationManager(configuration.Id, unitOfWork, QueueManager);
                // Whatever the loop check returns is sent back unchanged in the 200 response.
                var result = configurationManager.VerifyLoopsForCalculation(configuration); 
                return Ok(result);
            }
        }


        [HttpPost]
        [Route("api/expressions/placeholders")]
        public IHttpActionResult GetPlaceholders([FromBody]PlaceholdersRequest request)
        {
            var contextProvider = GetDesignTimeContextProvider(request);
            // ActionType is null when the request carries no CurrentAction.
            var actionType = request.CurrentAction?.ActionType;
            // The empty prefix here differs from GetFieldsPlaceholders, which passes
            // request.Prefix into the same context data.
            var smartContextData = new PlaceHolderContextData(contextProvider, request.ListId, request.Accelerator, actionType, "");

            // No fields factory is given at design time. During test evaluation, by contrast, a
            // FieldsPlaceHoldersFactory built from the loaded list fields is supplied.
            var placeholdersContextProvider = new NotificationsPlaceHoldersContextsProvider(null, request.Accelerator);

            var placeholders = placeholdersContextProvider.GetAllAvailablePlaceHoldersDefinitions(smartContextData);

            return Ok(placeholders);
        }

        [HttpPost]
        [Route("api/expressions/fieldsplaceholders")]
        public IHttpActionResult GetFieldsPlaceholders([FromBody] PlaceholdersRequest request)
        {
            var contextProvider = GetDesignTimeContextProvider(request);
            var actionType = request.CurrentAction?.ActionType;
            var smartContextData = new PlaceHolderContextData(contextProvider, request.ListId, request.Accelerator, actionType, request.Prefix);

            var placeholdersContextProvider = new NotificationsPlaceHoldersContextsProvider(null, request.Accelerator);

            var placeholders = placeholdersContextProvider.GetFieldsPlaceHoldersDefinitions(smartContextData);

            return Ok(placeholders);
        }

        [HttpPost]
        [Route("api/expressions/evaluate")]
        public IHttpActionResult EvaluateExpression([FromBody]EvaluateExpressionRequest request)
        {
            try
            {
                // A null request throws ArgumentNullException, which the first catch turns into a
                // 400. Any ArgumentNullException raised deeper in evaluation ends up with that
                // same fixed message.
                request.ArgumentNotNull(nameof(EvaluateExpressionRequest));

                var result = EvaluateTestExpression(request);

                return Ok(result);
            }
            catch (ArgumentNullException argNullException)
            {
                argNullException.TrackException(new TelemetryInfo());

                return BadRequest("Cannot evaluate - Argument can't be null");
            }
            catch (Exception ex)
            {
                // The request values are attached to the telemetry so that a failed evaluation can
                // be matched to its expression, list, item, web and tenant.
                TelemetryInfo telemtryInfo = new TelemetryInfo()
                {
                    Properties =
                    {
                        [nameof(request.Expression)] = request.Expression,
                        [nameof(request.ListId)] = request.ListId.ToString(),
                        [nameof(request.ListItemId)] = request.ListItemId.ToString(),
                        [nameof(request.WebUrl)] = request.WebUrl,
                        [nameof(request.TenantId)] = request.TenantId.ToString(),
                    }
                };

                ex.TrackException(telemtryInfo);

                // The exception message is appended to the 400 body, so the caller sees the
                // reason, for example the "Cannot load value" error thrown below.
                return BadRequest("Error occurred on evaluating expression. " + ex.Message);
            }
        }

        private object EvaluateTestExpression(EvaluateExpressionRequest request)
        {
            try
            {
                request.ArgumentNotNull(nameof(EvaluateExpressionRequest));

                var contextProvider = GetDesignTimeContextProvider(request);
                // Only the Workflow accelerator reads item versions. External resource loading,
                // set below, is enabled for both Workflow and WorkflowFrontEnd.
                var useVersions = request.Accelerator == ExpressionAcceleratorType.Workflow;
                var ctx = contextProvider.GetContext();

                var allList = new ListDataProvider(request.ListId, ctx).LoadListFields();
                // Fields are prepared before placeholders are matched against them.
                new FieldsManager().PrepareFields(allList);

                var expressionModel = new ExpressionModel(request.Expression);

                var fieldPlaceHolderLoader = new FieldPlaceHolderLoader();

                // The expression code is scanned for field placeholders first.
                // LoadFieldPlaceHolders then resolves them against the list fields and reports
                // whether action parameters are used.
                fieldPlaceHolderLoader.PrepareFieldPlaceHolders(expressionModel.Code);
                bool useInActionParameters;
                var fieldsPlaceHolders = fieldPlaceHolderLoader
                                            .LoadFieldPlaceHolders(allList, out useInActionParameters)
                                            .ToDictionary(x => x.Key, y => y.FieldInfo);

                // These names restrict both the data provider and the CAML ViewFields to the
                // fields the expression references.
                var listFieldsNames = fieldsPlaceHolders.Select(x => x.Key).ToList();

                // When action parameters are used, every list field becomes a placeholder keyed by
                // its internal name. Nulling the names makes ViewFields null through the ?. below,
                // so the query does not limit the fields returned.
                if (useInActionParameters)
                {
                    fieldsPlaceHolders = allList.ToDictionary(f => f.InternalName, f => FieldsInfoProvider.CreateFromSPField(f));
                    listFieldsNames = null;
                }

                var fieldPlaceHolders = new NotificationsPlaceHoldersContextsProvider(new FieldsPlaceHoldersFactory(fieldsPlaceHolders), request.Accelerator);
                var expression = new Expression(expressionModel, fieldPlaceHolders);

                var exData = new ExpressionDataSource()
                {
                    ItemId = request.ListItemId,
                    ListId = request.ListId,
                    TenantId = request.TenantId,
                    WebUrl = request.WebUrl,
                    SolutionId = request.SolutionId,
                    TestEvaluation = true,
                    SupportExternalResourceLoading = request.Accelerator == ExpressionAcceleratorType.WorkflowFrontEnd || request.Accelerator == ExpressionAcceleratorType.Workflow
                };

                // An item id below 1, such as 0, is treated as a create operation. No item is
                // loaded in that case, and every field gets its type's default value.
                bool createOpertaion = request.ListItemId < 1;
                ListItem item = null;

                if (!createOpertaion)
                {
                    var listItemDataProvider = new ListItemsDataProvider(ctx, listFieldsNames);
                    // A one-row view with RecursiveAll scope, so that an item stored inside a
                    // folder is still found by its ID.
                    var query = new zenririx.SPApps.Common.CamlQuery.CAML.View
                    {
                        RowLimit = "1",
                        Scope = "RecursiveAll",
                        ViewFields = listFieldsNames?.Select(x => new FieldRef() { Name = x }).ToList(),
                        Query = new Query { Where = new WhereFilter() }
                    };

                    query.Query.Where.FilterElement = new EqualFilter
                    {
                        FieldRef = new FieldRef { Name = "ID" },
                        Value = new ExpectedValue { Value = request.ListItemId.ToString(), Type = "Number" }
                    };
                    var caml = query.GetCAML();
                    // First throws when no item has that ID. The outer catch turns this into a
                    // 400.
                    item = listItemDataProvider.GetListItems(request.ListId, caml).First();

                    if (useVersions)
                    {
                        // Loads at most two versions. The first supplies the current values and
                        // the last supplies the original values when there are two.
                        ctx.Load(item, it => it.Versions.Take(2));
                        ctx.ExecuteQueryRetry();
                        var versions = item.Versions;
                    }
                }

                exData.SharedData = new Dictionary<string, object>(); ;
                // The item's list, as a Loop over related items reads it (LoopListManager).
                exData.ItemRelatedData = new Dictionary<string, object>() { { "ListId", createOpertaion ? string.Empty : request.ListId.ToString() } };
                exData.AdditionalFieldInfo = new Dictionary<string, string>();
                exData.FieldValues = new Dictionary<string, string>();
                exData.OriginalFieldValues = new Dictionary<string, string>();
                exData.VersionsUsed = useVersions;

                // Converters use locale-invariant formatting, so the values passed to the
                // expression do not depend on the server culture.
                var rawConvertersFactory = new RawValueConvertersFactory(ConverterTypes.LocaleInvariant);
                var defaultValueFactory = new zenririx.CSOM.Normalizers.FromRaw.DefaultValuesProviders.DefaultValueProvidersFactory();

                foreach (var placeholder in fieldsPlaceHolders)
                {
                    var name = placeholder.Key;
                    var type = placeholder.Value.FieldType;

                    // Every placeholder gets an AdditionalFieldInfo entry, even one later skipped
                    // by continue. The keys come from a dictionary, so Add never meets a
                    // duplicate.
                    exData.AdditionalFieldInfo.Add(placeholder.Key, string.Empty);
                    object value = null;
                    object originalValue = null;
                    bool flag = true;


                    if (createOpertaion)
                    {
                        // For a create operation, current and original values are the same
                        // default, so the expression sees no change.
                        var defaultValProvider = defaultValueFactory.GetDefaultValueProvider(type);
                        value = defaultValProvider.GetDefaultValue();
                        originalValue = defaultValProvider.GetDefaultValue();
                    }
                    else
                    {
                        var fieldValues = new Dictionary<string, object>();

                        if (useVersions)
                        {
                            var versionSpecificFieldValues = item.Versions.FirstOrDefault().FieldValues;
                            var allFieldValues = item.FieldValues;
                            // Values from the version take precedence, and item values fill only
                            // the keys the version lacks.
                            fieldValues = versionSpecificFieldValues.Concat(allFieldValues.Where(x => !versionSpecificFieldValues.ContainsKey(x.Key)))
                                        .ToDictionary(x => x.Key, y => y.Value);
                        }
                        else
                        {
                            fieldValues = item.FieldValues;
                        }
                        if (fieldValues.TryGetValue(name, out var fldValue))
                        {
                            var currentFieldConverter = rawConvertersFactory.GetFieldConverter(type, name, fieldValues[name]);

                            // Original values come from the older loaded version only with
                            // versions and a count above 1. Otherwise the set is empty, so the
                            // merge below makes the original equal the current values.
                            var originalFieldValues = (useVersions && item.Versions.Count > 1) ? item.Versions.LastOrDefault().FieldValues as Dictionary<string, object> : new Dictionary<string, object>();

                            // Original keys are kept only if the current set also has them, and
                            // the remaining keys are filled from the current values. Because name
                            // is in fieldValues, the lookup of actualOriginalFieldValues[name]
                            // below always finds it.
                            var actualOriginalFieldValues = originalFieldValues.Where(f => fieldValues.ContainsKey(f.Key)).ToDictionary(f => f.Key, f => f.Value);

                            var fieldValuesLeft = fieldValues.Where(f => !actualOriginalFieldValues.ContainsKey(f.Key));
                            actualOriginalFieldValues = actualOriginalFieldValues.Concat(fieldValuesLeft).ToDictionary(li => li.Key, li => li.Value);

                            var currentOriginalFieldConverter = rawConvertersFactory.GetFieldConverter(type, name, actualOriginalFieldValues[name]);

                            // PrepareData returns true when it has queued loads on the context.
                            // These must run before Convert reads the data.
                            if (currentFieldConverter.PrepareData(ctx))
                            {
                                ctx.ExecuteQueryRetry();
                            }

                            if (currentOriginalFieldConverter.PrepareData(ctx))
                            {
                                ctx.ExecuteQueryRetry();
                            }

                            value = currentFieldConverter.Convert();
                            originalValue = currentOriginalFieldConverter.Convert();
                        }
                        else if (useInActionParameters)
                        {
                            flag = false;
                            continue;
                        }
                        else
                        {
                            // Outside that case, a referenced field missing from the item stops
                            // evaluation. The message reaches the caller through the 400 response.
                            throw new Exception("Cannot load value of '" + name + "' field.");
                        }
                    }

                    if (flag)
                    {
                        // Values are stored as their ToString text, and a null value stays null
                        // instead of becoming an empty string.
                        exData.FieldValues.Add(name, value != null ? value.ToString() : null);
                        exData.OriginalFieldValues.Add(name, originalValue != null ? originalValue.ToString() : null);
                    }
                }

                // Each pass may queue more loads. The query runs, and preparation repeats until
                // the expression reports nothing pending.
                while (expression.PrepareDataForEvaluation(ctx, exData))
                {
                    ctx.ExecuteQueryRetry();
                }

                // Only EvaluationResult is returned to the caller.
                return expression.EvaluateExpression(exData).EvaluationResult;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        private IContextProvider GetDesignTimeContextProvider(BaseRequest request)
        {
            // A new context provider is built for every request from its tenant id and web URL.
            // Both the placeholder endpoints and test evaluation use it.
            return ClientContextProvider.CreateContextProvider(request.TenantId, request.WebUrl);
        }
    }
}
