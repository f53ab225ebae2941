/*
 * Provides the shared machinery for server-side list item actions: a derived action implements
 * ExecuteActionAsync, and callers run it through ExecuteAsync, which reports any failure to
 * telemetry with the action's identity, target item and named expression results before
 * rethrowing. The constructor copies every collaborator an action needs (context, history logger,
 * expression manager, output store, providers) from the runner data, so all actions of one run
 * share them. GetActionExpressions reflects over the action data's JSON-named properties, building
 * the expression codes and filling dataActionProps with matching names. GetEvaluationResultModel
 * later relies on that list to label results by position. The remaining helpers parse expression
 * results into users, groups, emails or plain values, write history entries, check HTTP responses
 * and choose the client context for a list URL.
 */
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using zenririx.CSOM.Normalizers.FieldValues;
using zenririx.Common.SPAccessProvider;
using zenririx.PartnerPortal.Connectors.ConnectorData;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Actions.Permissions.Common;
using zenririx.SPApps.Common.ServerActions.Common;
using zenririx.SPApps.Common.ServerActions.Managers;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerUtilities;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Mail;
using System.Reflection;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions
{
    public abstract class BaseAction
    {
        /// <summary>
        /// Backing field for ActionData; it is assigned only by the constructor, through the
        /// private setter.
        /// </summary>
        private BaseActionData actionData;

        /// <summary>
        /// Each concrete action does its real work here; callers should go through ExecuteAsync so
        /// failures are logged before they propagate.
        /// </summary>
        protected abstract Task ExecuteActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults);
        /// <summary>
        /// Names of the JSON properties whose codes were added by GetEvaluationActionData, in the
        /// same order as those codes, so index i here labels evaluation result i.
        /// </summary>
        protected List<string> dataActionProps = new List<string>();

        public BaseAction(BaseActionData actionData, ExecuteActionsRunnerData runnerData)
        {
            this.ActionData = actionData;

            ExecutionContext = runnerData.ExecutionContext;
            HistoryLogger = runnerData.HistoryLogger;
            ExpressionsValuesManager = runnerData.ExpressionsValuesManager;
            ContextData = runnerData.ContextData;
            ConnectorDataProvider = runnerData.ConnectorDataProvider;
            RoleDefinitionProvider = runnerData.RoleDefinitionProvider;
            SiteGroupsProvider = runnerData.SiteGroupsProvider;
            SiteUsersProvider = runnerData.SiteUsersProvider;
            ListItemVersionHandler = runnerData.ListItemVersionHandler;
            // Cross-site access is read once per action from app settings; only the text "true",
            // in any casing, enables it, so a missing key or "yes" leaves it false.
            AllowCrossSite = string.Equals(ConfigurationManager.AppSettings["AllowCrossSite"], "true", StringComparison.OrdinalIgnoreCase);
        }

        protected bool AllowCrossSite { get; }

        protected virtual BaseActionData ActionData
        {
            get => actionData;
            private set => actionData = value;
        }

        protected ExecutionContext ExecutionContext { get; set; }
        protected IActionHistoryLogger HistoryLogger { get; set; }
        protected ActionsDataExpressionValuesManager ExpressionsValuesManager { get; set; }
        protected ActionsExecutionContextData ContextData { get; set; }
        protected IConnectorDataProvider ConnectorDataProvider { get; private set; }
        protected RoleDefinitionProvider RoleDefinitionProvider { get; }
        protected SiteGroupsProvider SiteGroupsProvider { get; }
        protected SiteUsersProvider SiteUsersProvider { get; }
        protected IActionListItemsVersionHandler ListItemVersionHandler { get; set; }

        /// <summary>
        /// Runs the derived action and, on failure, records telemetry and rethrows with the
        /// original stack trace via throw;, so callers still see the exception.
        /// </summary>
        public async Task ExecuteAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            try
            {
                await ExecuteActionAsync(item, evaluationResults);
            }
            catch (Exception ex)
            {
                TelemetryInfo telemetryInfo = new TelemetryInfo()
                {
                    Properties = new Dictionary<string, string>
                    {
                        { "ActionId", ActionData.Id.ToString() },
                        { "ActionTitle", ActionData.Title },
                        { "onerror", ActionData.Condition },
                        { "ActionType", ActionData.Type },
                        { "ActionInternalName", ActionData.InternalName }
                    }
                };

                // Stays -1 in telemetry when the item's Id cannot be read, for example when the Id
                // property was not loaded into the CSOM object and the getter throws.
                int itemId = -1;
                try
                {
                    itemId = item.Id;
                }
                catch (Exception excGetId)
                {
                    //Impossible to get the current item ID.
                }

                string evaluationResultsAsJson = string.Empty;
                // Serializing the results can fail, for instance when the results list is shorter
                // than dataActionProps and indexing throws, so a fixed text is logged instead of
                // losing the original exception.
                try
                {
                    evaluationResultsAsJson = JsonConvert.SerializeObject(GetEvaluationResultModel(evaluationResults));
                }
                catch (Exception excGetOutputs)
                {
                    evaluationResultsAsJson = "Error serializing outputs.";
                }

                // These entries overwrite or add to the dictionary built above; TargetItemId,
                // WebUrl, TenantId and Outputs exist only from this point.
                telemetryInfo.Properties["TargetItemId"] = itemId.ToString();
                telemetryInfo.Properties["ActionId"] = ActionData.Id.ToString();
                telemetryInfo.Properties["ActionType"] = ActionData.Type;
                telemetryInfo.Properties["ActionTitle"] = ActionData.Title;
                telemetryInfo.Properties["WebUrl"] = ExecutionContext.WebUrl;
                telemetryInfo.Properties["TenantId"] = ExecutionContext.TenantId.ToString();
                telemetryInfo.Properties["Outputs"] = evaluationResultsAsJson;

                TelemetryLogger.TrackException(ex, telemetryInfo);

                throw;
            }
        }


        /// <summary>
        /// Pairs each recorded property name with the result at the same index, e.g. names
        /// ["to","subject"] and results [r0,r1] give {"to": r0, "subject": r1}; the results list
        /// must have at least as many entries as dataActionProps, and a repeated name makes
        /// Dictionary.Add throw.
        /// </summary>
        protected Dictionary<string, ExpressionEvaluationResult> GetEvaluationResultModel(List<ExpressionEvaluationResult> evaluationResultValues)
        {
            var actionModel = new Dictionary<string, ExpressionEvaluationResult>();
            for (int i = 0; i < dataActionProps.Count; i++)
            {
                actionModel.Add(dataActionProps[i], evaluationResultValues[i]);
            }
            return actionModel;
        }

        protected virtual BaseActionData GetActionData()
        {
            return ActionData;
        }

        /// <summary>
        /// Calling this has a side effect: it appends to dataActionProps, which
        /// GetEvaluationResultModel needs to label results.
        /// </summary>
        public virtual List<string> GetActionExpressions()
        {
            return GetEvaluationActionData(ActionData).ExpressionCodes;
        }

        /// <summary>
        /// Walks every public property of the runtime action data type and, for each JsonProperty
        /// attribute not named "onerror", collects its expression codes in reflection order.
        /// </summary>
        protected EvaluationActionData GetEvaluationActionData(BaseActionData actionData)
        {
            EvaluationActionData evActionData = new EvaluationActionData();

            foreach (var prop in actionData.GetType().GetProperties())
            {
                foreach (var attr in prop.GetCustomAttributes(inherit: true))
                {
                    var propAttr = attr as JsonPropertyAttribute;
                    if (propAttr != null && propAttr.PropertyName != "onerror")
                    {
                        var codes = ProcessEvaluationActionDataProperties(actionData, prop, propAttr);
                        evActionData.ExpressionCodes.AddRange(codes);
                    }
                }
            }

            return evActionData;
        }

        /// <summary>
        /// Base version records the property's JSON name and returns one code, keeping names and
        /// codes aligned one to one; overrides should keep that alignment for
        /// GetEvaluationResultModel.
        /// </summary>
        protected virtual List<string> ProcessEvaluationActionDataProperties(BaseActionData actionData, PropertyInfo prop, JsonPropertyAttribute propAttr)
        {
            dataActionProps.Add(propAttr.PropertyName);
            return GetEvaluationCodes(actionData, prop);
        }

        private List<string> GetEvaluationCodes(BaseActionData actionData, PropertyInfo p)
        {
            // A null property value becomes an empty string code; other values use their ToString
            // text, so a number 5 yields "5".
            string value = p.GetValue(actionData)?.ToString();

            return new List<string>
            {
                PrepareValueAsString(value)
            };
        }

        protected string PrepareValueAsString(string fieldValue)
        {
            return fieldValue == null ? string.Empty : fieldValue;
        }

        /// <summary>
        /// Stores an action's outputs under its InternalName so later steps can reference them;
        /// actions without an InternalName store nothing.
        /// </summary>
        public void SetOutput(object outputs)
        {
            if (!string.IsNullOrEmpty(ActionData.InternalName))
            {
                // Turns each public property of the outputs object into a dictionary entry, e.g.
                // new { Count = 3, Url = "x" } becomes {"Count": 3, "Url": "x"}; outputs must not
                // be null.
                var outputsDict = outputs.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(outputs));
                ContextData.ActionsOutput.setValue(ActionData.InternalName, outputsDict);
            }
        }

        /// <summary>
        /// Folder content type IDs in SharePoint start with "0x0120", so "0x012000AB" returns true
        /// and "0x0100..." returns false; a null ID throws.
        /// </summary>
        protected bool IsFolderContentType(string contentTypeId)
        {
            return contentTypeId.IndexOf("0x0120") == 0;
        }

        /// <summary>
        /// Writes a history entry under the action's title; the custom message is added only when
        /// non-empty and gets a "Message: " prefix.
        /// </summary>
        protected void WriteSuccessToLogHistory(string customMessage)
        {
            using (ActionExecutionLogScope logScope = new ActionExecutionLogScope(ActionData.Title, HistoryLogger))
            {
                if (!string.IsNullOrEmpty(customMessage))
                {
                    logScope.SetCustomMessage("Message: " + customMessage);
                }
            }
        }

        /// <summary>
        /// Same as the success entry, but the scope is also marked failed with the given details,
        /// which are passed even when null.
        /// </summary>
        protected void WriteErrorToLogHistory(string customErrorMessage, string errorDetails)
        {
            using (ActionExecutionLogScope logScope = new ActionExecutionLogScope(ActionData.Title, HistoryLogger))
            {
                if (!string.IsNullOrEmpty(customErrorMessage))
                {
                    logScope.SetCustomMessage("Message: " + customErrorMessage);
                }

                logScope.MarkFailed(errorDetails);
            }
        }

        /// <summary>
        /// Like the error variant, but marks the entry as a warning rather than a failure.
        /// </summary>
        protected void WriteWarningToLogHistory(string customWarningMessage, string warningDetails)
        {
            using (ActionExecutionLogScope logScope = new ActionExecutionLogScope(ActionData.Title, HistoryLogger))
            {
                if (!string.IsNullOrEmpty(customWarningMessage))
                {
                    logScope.SetCustomMessage("Message: " + customWarningMessage);
                }

                logScope.MarkWarning(warningDetails);
            }
        }

        /// <summary>
        /// Does nothing for 2xx responses; otherwise logs the status, reason and body, then throws
        /// HttpRequestException.
        /// </summary>
        protected async Task ThrowErrorOnBadResponseAsync(HttpResponseMessage response)
        {
            if (!response.IsSuccessStatusCode)
            {
                string responseText = string.Empty;
                // Reading the body may itself fail; the exception is then built from status and
                // reason alone.
                try
                {
                    responseText = await response.Content.ReadAsStringAsync();
                }
                catch (Exception responseTextEx)
                {
                    //Error while trying to read the content, the response message is returned only.
                }

                TelemetryLogger.TrackException("How&Where EmbedUrlToken Exception:",
                    new Dictionary<string, string>()
                    {
                        { "ResponseStatusCode", response.StatusCode.ToString() },
                        { "ResponseReasonPhrase", response.ReasonPhrase },
                        { "ResponseText", responseText }
                    });

                // For example a 404 gives "Status Code: 404. Reason: Not Found"; a non-empty body
                // is attached as the inner exception message.
                string message = $"Status Code: {(int)response.StatusCode}. Reason: {response.ReasonPhrase}";
                if (!string.IsNullOrEmpty(responseText))
                {
                    throw new HttpRequestException(message, new Exception(responseText));
                }
                else
                {
                    throw new HttpRequestException(message);
                }
            }
        }

        /// <summary>
        /// Case-insensitive match on "true", "yes" or "1": "YES" gives true, while "on", "2" and
        /// null give false.
        /// </summary>
        protected bool GetBooleanFromExpression(string expression)
        {
            string[] acceptedStrings = new string[] { "true", "yes", "1" };
            return expression != null && acceptedStrings.Contains(expression.ToLower());
        }

        /// <summary>
        /// Delegates to StringEnum.Parse, passing defaultValue through.
        /// </summary>
        protected TEnum GetEnumFromExpression<TEnum>(string expression, TEnum defaultValue) where TEnum : struct
        {
            return StringEnum.Parse(expression, defaultValue);
        }

        /// <summary>
        /// Resolves an expression result into SharePoint users and groups; strings are split into
        /// tokens, collections are handled recursively, and any token that cannot be resolved ends
        /// in an exception or a failed TryAdd call.
        /// </summary>
        protected async Task<UsersAndGroups> ParseUsersOrGroupsAsync(
            object expressionResult,
            bool supportSharePointGroups = true,
            SiteGroupsProvider providerForGroups = null,
            SiteUsersProvider providerForUsers = null)
        {
            var result = new UsersAndGroups();
            // Explicit providers override the action's own, and the resolved pair is passed down
            // into recursive calls so nested items use the same lookups.
            var groups = providerForGroups ?? SiteGroupsProvider;
            var users = providerForUsers ?? SiteUsersProvider;

            // Strings are tested before IEnumerable because string implements IEnumerable and
            // would otherwise be walked character by character.
            if (expressionResult is string)
            {
                var toParse = expressionResult as string;
                var valuesToParse = toParse.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                            .Select(v => v.Trim())
                            .Where(v => !string.IsNullOrEmpty(v));

                foreach (string value in valuesToParse)
                {
                    if (CommonUtility.IsEmail(value))
                    {
                        await result.TryAddUserAsync(value, users, true);
                    }
                    else if (value.Contains(SPGroupMarkers.SP_GROUP_MARKER))
                    {
                        if (!supportSharePointGroups || !await result.TryAddGroupAsync(value, groups, false))
                        {
                            await result.TryAddUserAsync(value, users, true);
                        }
                    }
                    else if (int.TryParse(value, out int lookupValue))
                    {
                        var user = await users.GetUserByIdAsync(lookupValue);
                        if (user != null)
                        {
                            result.Users.Add(user);
                        }
                        else
                        {
                            throw new Exception(string.Format("No user found by lookup id '{0}'.", lookupValue));
                        }
                    }
                    else
                    {
                        if (!supportSharePointGroups || !await result.TryAddGroupAsync(value, groups, false))
                        {
                            await result.TryAddUserAsync(value, users, true);
                        }
                    }
                }
            }
            else if (expressionResult is IEnumerable)
            {
                IEnumerable toParse = (IEnumerable)expressionResult;
                foreach (object obj in toParse)
                {
                    var res = await ParseUsersOrGroupsAsync(obj, supportSharePointGroups, groups, users);
                    result.Users.AddRange(res.Users);
                    result.Groups.AddRange(res.Groups);
                }
            }
            else if (expressionResult is RawUserData)
            {
                RawUserData toParse = (RawUserData)expressionResult;
                if (!string.IsNullOrEmpty(toParse.Email))
                {
                    await result.TryAddUserAsync(toParse.Email, users, true);
                }
                else if (supportSharePointGroups)
                {
                    await result.TryAddGroupAsync(toParse.DisplayName, groups, true);
                }
                else
                {
                    throw new Exception(string.Format("No user with email address. User data '{0}'.", toParse));
                }
            }
            else if (expressionResult is int)
            {
                int lookupValue = (int)expressionResult;
                var user = await users.GetUserByIdAsync(lookupValue);
                if (user != null)
                {
                    result.Users.Add(user);
                }
                else
                {
                    throw new Exception(string.Format("No user found by lookup id '{0}'.", lookupValue));
                }
            }
            else
            {
                throw new Exception("Expression result is of not supported type to parse!");
            }

            // Removes entries repeated across tokens or nested items before returning.
            result.RemoveDuplicates();
            return result;
        }

        /// <summary>
        /// Whitespace-only text counts as not set, the same as null or empty.
        /// </summary>
        protected bool IsPropertySet(string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// Collects lowercased email addresses from a string, collection or raw user data; the
        /// result is invalid for unsupported types.
        /// </summary>
        protected virtual ParseResult ParseEmails(object expressionResult)
        {
            var parsedEmails = new ParseResult();

            if (expressionResult is string)
            {
                parsedEmails = ParseEmail(expressionResult as string);
            }
            else if (expressionResult is IEnumerable)
            {
                var toParse = (IEnumerable)expressionResult;
                // Stops at the first invalid item and keeps its error message; addresses from
                // earlier items stay in the result.
                foreach (var item in toParse)
                {
                    var itemResult = ParseEmails(item);
                    if (itemResult.IsValid)
                    {
                        parsedEmails.Emails.AddRange(itemResult.Emails);
                    }
                    else
                    {
                        parsedEmails.IsValid = false;
                        if (!string.IsNullOrEmpty(parsedEmails.ErrorMessage))
                        {
                            break;
                        }
                        parsedEmails.ErrorMessage = itemResult.ErrorMessage;
                        break;
                    }
                }
            }
            else if (expressionResult is RawUserData)
            {
                var data = (RawUserData)expressionResult;
                // Raw user data without an email adds nothing and still leaves the result valid.
                if (!string.IsNullOrEmpty(data.Email))
                {
                    parsedEmails.Emails.Add(data.Email.ToLower());
                }
            }
            else
            {
                parsedEmails.IsValid = false;
                parsedEmails.ErrorMessage = "Not supported parameter type.";
            }

            return parsedEmails;
        }

        /// <summary>
        /// Each token is checked by constructing a MailAddress, which throws on malformed text;
        /// invalid tokens are skipped, every valid one is still added, and only the first error
        /// message is kept.
        /// </summary>
        protected virtual ParseResult ParseEmail(string value)
        {
            var parsedEmails = new ParseResult();
            var emails = value.Split(new char[] { ',', ';' }).Select(v => v.Trim()).Where(v => !string.IsNullOrEmpty(v));
            foreach (string email in emails)
            {
                try
                {
                    new MailAddress(email);
                    parsedEmails.Emails.Add(email.ToLower());
                }
                catch (Exception exc)
                {
                    parsedEmails.IsValid = false;
                    if (string.IsNullOrEmpty(parsedEmails.ErrorMessage))
                    {
                        parsedEmails.ErrorMessage = "Not valid email address '" + email + "'. Error: " + exc.Message;
                    }
                }
            }

            return parsedEmails;
        }

        /// <summary>
        /// Flattens a string, collection or raw user data into trimmed values; any exception is
        /// captured as an invalid result instead of thrown.
        /// </summary>
        public ParseResult ParseValues(object parsingObject, Func<RawUserData, string> parseRawUserData = null)
        {
            var parseResult = new ParseResult();
            try
            {
                if (parsingObject is string)
                {
                    parseResult.Values.AddRange(((string)parsingObject)
                        .Split(new char[] { ',', ';' })
                        .Select(v => v.Trim())
                        .Where(v => !string.IsNullOrEmpty(v)));
                }
                else if (parsingObject is IEnumerable)
                {
                    var toParse = (IEnumerable)parsingObject;
                    foreach (var item in toParse)
                    {
                        // Nested items are parsed without parseRawUserData, so raw user data
                        // inside a collection contributes its lowercased email.
                        var itemResult = ParseValues(item);
                        if (itemResult.IsValid)
                        {
                            parseResult.Values.AddRange(itemResult.Values);
                        }
                        else
                        {
                            parseResult.IsValid = false;
                            if (!string.IsNullOrEmpty(parseResult.ErrorMessage))
                            {
                                break;
                            }
                            parseResult.ErrorMessage = itemResult.ErrorMessage;
                            break;
                        }
                    }
                }
                else if (parsingObject is RawUserData)
                {
                    var data = (RawUserData)parsingObject;
                    // Without a custom function the lowercased email is used; with one, its
                    // non-empty result is added as returned.
                    if (parseRawUserData == null)
                    {
                        if (!string.IsNullOrEmpty(data.Email))
                        {
                            parseResult.Values.Add(data.Email.ToLower());
                        }
                    }
                    else
                    {
                        //using a provided parse function
                        var result = parseRawUserData(data);
                        if (!string.IsNullOrEmpty(result))
                        {
                            parseResult.Values.Add(result);
                        }
                    }
                }
                else
                {
                    parseResult.IsValid = false;
                    parseResult.ErrorMessage = "Not supported parameter type.";
                }
            }
            catch (Exception exc)
            {
                parseResult.IsValid = false;
                parseResult.ErrorMessage = exc.Message;
            }
            return parseResult;
        }

        protected virtual void EnsureConnectorTrusted()
        {
            throw new Exception("The connector from action " + ActionData.Title + " of type " + ActionData.Type + " is not supported!");
        }

        protected void ValidateSiteCollection(string siteCollectionUrl)
        {
            throw new Exception("The connector from action " + ActionData.Title + " of type " + ActionData.Type + " is not supported!");
        }

        /// <summary>
        /// Picks the client context for a list: the current site unless cross-site access is
        /// enabled and the URL type is dynamic or any-site.
        /// </summary>
        protected ClientContext CreateContextFromListUrl(ClientContext currentSiteContext, string listUrlType, string listUrl)
        {
            // An unrecognized or empty type parses to NONE, which keeps the current context.
            ListUrlType urlType = StringEnum.Parse<ListUrlType>(listUrlType, ListUrlType.NONE);

            if (AllowCrossSite)
            {
                if (urlType == ListUrlType.DYNAMIC || urlType == ListUrlType.ANY_SITE_URL_TYPE)
                {
                    // Builds an absolute web URL from the tenant root of the current context and
                    // the web part of the list URL, then clones the context for it.
                    string webUrl = zenririx.SPApps.Common.ServerUtilities.Urls.UrlsHelper.GetWebUrlFromListUrl(listUrl);
                    string siteUrl = zenririx.SPApps.Common.ServerAPI.Utilities.UrlUtility.CombineUrl(zenririx.SPApps.Common.ServerUtilities.Urls.UrlsHelper.GetTenantUrl(currentSiteContext.Url), webUrl);
                    return currentSiteContext.Clone(siteUrl);
                }
            }

            // The returned context may be the same instance that was passed in, so callers must
            // not dispose it separately from the original.
            return currentSiteContext;
        }
    }
}
