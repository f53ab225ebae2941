/*
 * Runs a CAML query against a SharePoint list and publishes the matching items as this action's
 * output. ExecuteSpecificListActionAsync takes the evaluated CAML expression and turns it into
 * query XML through CAMLProvider. It then fetches the items through the app-principal context and
 * outputs both their raw field values and an HTML table built from their text values and the
 * query's view fields. Before evaluation, GetActionExpressions rewrites the stored CAMLQuery in
 * place, so the base class works with the rewritten text. The constructor adds the list URLs the
 * link builder reads to the list properties the base class loads.
 */
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using zenririx.SPApps.Common.CamlQuery;
using zenririx.SPApps.Common.ServerActions.Actions.ListItemCommon;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using System.Web;
using zenririx.Common.SPAccessProvider;
using zenririx.SPApps.Common.ServerActions.Helpers;
using System.Linq.Expressions;

namespace zenririx.SPApps.Common.ServerActions.Actions.GetItems
{
    public partial class GetItemsAction : ListItemAction
    {
        #region Private Fields

        /// <summary>
        /// Backing store for ActionData; the constructor sets it to the same object it passes to
        /// the base class.
        /// </summary>
        private GetItemsActionData _ActionData;

        #endregion Private Fields

        #region Public Constructors

        public GetItemsAction(GetItemsActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            ActionData = actionData;
            // Appends DefaultDisplayFormUrl and DefaultViewUrl to the LoadListProps set by the
            // base constructor and keeps its entries; GetLinkToSPListItem reads DefaultViewUrl.
            LoadListProps = LoadListProps.Concat(new Expression<Func<List, object>>[] { l => l.DefaultDisplayFormUrl, l => l.DefaultViewUrl }).ToArray();
        }

        #endregion Public Constructors

        #region Protected Properties
        protected GetItemsActionData ActionData
        {
            get
            {
                return _ActionData;
            }

            set
            {
                _ActionData = value;
            }
        }

        #endregion Protected Properties

        #region Protected Methods

        protected override async Task ExecuteSpecificListActionAsync(List list, ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            // When the CAML expression evaluates to null, the null-conditional leaves the query
            // string null, and CAMLProvider receives that null.
            var evaluationResultModel = GetEvaluationResultModel(evaluationResults);

            // Get parameters
            var camlQuery = (evaluationResultModel[ExpressionModel.APP_CAMLQueryExpression].EvaluationResult)?.ToString();

            // Parse CAML
            CAMLProvider camlProvider = new CAMLProvider(new CamlModel() { Query = camlQuery });

            // GetCamlXml yields both the query text (Caml) sent to the list and the ViewFields
            // later used to pick the table columns.
            var camlXml = camlProvider.GetCamlXml(ExecutionContext.AppPrincialContext);

            // Items keep query order, so outputItems[i] and spFieldStringValues[i] below describe
            // the same item.
            List<ListItem> items = await GetListItemsAsync(camlXml.Caml, list);

            // Each item's FieldValues is copied into a new dictionary, so the output carries the
            // typed values while the table is built from the text forms.
            var outputItems = items.Select(listItem => new Dictionary<string, object>(listItem.FieldValues)).ToArray();

            // Get the string values for the item
            var spFieldStringValues = items.Select(listItem => listItem.FieldValuesAsText).ToArray();

            // Items carries the typed values for later actions, and HtmlTable is rendered from the
            // text values and view fields.
            GetItemsActionOutputs outputs = new GetItemsActionOutputs()
            {
                Items = outputItems,
                HtmlTable = GetHtmlTable(list, spFieldStringValues, camlXml.ViewFields)
            };


            this.SetOutput(outputs);
        }

        /// <summary>
        /// Overwrites ActionData.CAMLQuery before the base class collects expressions, so the
        /// rewrite persists for GetItemsActionData.GetExpressionModels. IsNull and IsNotNull
        /// elements are removed, and Contains elements are replaced by a fixed In clause on ID.
        /// Each pattern matches an element only when its body contains none of the characters in
        /// its bracket class, such as '/' or '&gt;'. A null CAMLQuery makes Regex.Replace throw.
        /// </summary>
        public override List<string> GetActionExpressions()
        {
            //SP List doesn't support these CAML query language
            string camlquery = ActionData.CAMLQuery;
            camlquery = Regex.Replace(camlquery, @"<IsNull>[^(/IsNull>)]*</IsNull>", string.Empty);
            camlquery = Regex.Replace(camlquery, @"<IsNotNull>[^(/IsNotNull>)]*</IsNotNull>", string.Empty);
            camlquery = Regex.Replace(camlquery, @"<Contains>[^(/Contains>)]*</Contains>", "<In><FieldRef Name=\"ID\"/><Values><Value Type=\"Integer\">14</Value></Values></In>");
            camlquery = Regex.Replace(camlquery, @"<Contains><FieldRef Name=""People"" />[^(/Contains>)]*</Contains>", string.Empty);

            ActionData.CAMLQuery = camlquery;
            // The base class now reads the rewritten query.
            return base.GetActionExpressions();
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Runs the query through the app-principal context's GetListItems and returns the items as
        /// a list, or null when that call yields null. The awaited completed task means the method
        /// never yields, and the using block disposes that context afterwards.
        /// </summary>
        private async Task<List<ListItem>> GetListItemsAsync(string camlQuery, List spList)
        {
            ListItemCollection spListItems = null;

            using (var queryContext = ExecutionContext.AppPrincialContext)
            {
                spListItems = queryContext.GetListItems(spList, camlQuery);
                await Task.CompletedTask;
            }


            return spListItems == null ? null : spListItems.ToList();
        }

        /// <summary>
        /// Picks table columns from viewFields: for lists that are not document libraries, the
        /// built-in names below are dropped, while document libraries keep every column. A
        /// non-empty limitToFields replaces that result with the named fields in its own order,
        /// skipping unknown names and keeping built-ins; for example, ["Title","Nope"] yields only
        /// Title.
        /// </summary>
        private List<Field> FilterSPFields(List spList, List<Field> viewFields, List<string> limitToFields)
        {
            bool isDoc = spList.BaseType == BaseType.DocumentLibrary;
            var inferredColumns = new[] { "ID", "Title", "Modified", "Created", "FileLeafRef", "Editor", "Author", "ContentType", "EncodedAbsUrl", "Folder", "FolderChildCount", "ItemChildCount", "Attachments" };
            List<Field> spFields = viewFields.Where(n => isDoc || !inferredColumns.Contains(n.InternalName)).ToList();

            if (limitToFields != null && limitToFields.Count() > 0)
            {
                spFields = new List<Field>();
                foreach (var fieldName in limitToFields)
                {
                    var spListField = viewFields.FirstOrDefault(n => n.InternalName == fieldName);
                    if (spListField != null)
                        spFields.Add(spListField);
                }
            }

            return spFields;
        }

        /// <summary>
        /// Builds the host URL, the list default view URL and "?ID=" plus the encoded id, then,
        /// unless openListInDevTools is set, appends "&amp;" and the view string with "?"+id
        /// removed. For example, with id "7" and view string "?7", the link ends in "?ID=7&amp;".
        /// </summary>
        private string GetLinkToSPListItem(List list, string listItemId, string viewParameterStr, bool openListInDevTools)
        {
            var hostUrl = UrlUtility.GetHostUrl(this.ExecutionContext.WebUrl);
            var listDefaultViewUrl = list.DefaultViewUrl;
            var linkToList = UrlUtility.CombineUrl(hostUrl, listDefaultViewUrl);
            var viewParameterValue = HttpUtility.UrlEncode(viewParameterStr.Replace("?" + listItemId, string.Empty));
            var itemId = HttpUtility.UrlEncode(listItemId);

            return linkToList + "?" + "ID=" + itemId + (!openListInDevTools ? "&" + viewParameterValue : string.Empty);
        }

        /// <summary>
        /// Gives the base class the typed data object set in the constructor.
        /// </summary>
        protected override BaseActionData GetActionData()
        {
            return ActionData;
        }

        #endregion Private Methods
    }
}
