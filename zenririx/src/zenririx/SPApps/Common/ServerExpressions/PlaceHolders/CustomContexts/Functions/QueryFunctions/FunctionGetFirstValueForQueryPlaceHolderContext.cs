/*
 * Evaluates GetFirstValueForQuery. Its three arguments are a list URL, a CAML query and a field
 * name. It loads at most one matching item, requesting only that field, and returns that field's
 * value, or null when no item matches.
 */
using Microsoft.SharePoint.Client;
using zenririx.CSOM.DataProviders;
using System;
using System.Linq;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.Functions.QueryFunctions
{
    /// <summary>
    /// [[@Functions.GetFirstValueForQuery('List web-relative or server-relative Url', 'Caml query', 'FieldName')]]
    /// </summary>
    [PlaceHolderContextDefinition("GetFirstValueForQuery('List Url', 'Caml query', 'FieldName')",
        Key = "[[@Functions.GetFirstValueForQuery('List web-relative or server-relative Url', 'Caml query', 'FieldName')]]",
        ParentContext = typeof(FunctionsPlaceHolderContext))]
    public class FunctionGetFirstValueForQueryPlaceHolderContext : FunctionGetFieldValuesBasePlaceHolderContext
    {
        public FunctionGetFirstValueForQueryPlaceHolderContext() { }

        protected override object EvaluateFunction(ExpressionDataSource dataSource, object[] evaluatedArguments)
        {
            // Arguments are read by position and cast with as, so a non-string argument becomes
            // null.
            string listUrl = evaluatedArguments[0] as string;
            string camlQuery = evaluatedArguments[1] as string;
            string fieldName = evaluatedArguments[2] as string;

            // Only the field name is checked here; an empty field name throws before any server
            // call.
            if (string.IsNullOrEmpty(fieldName))
            {
                throw new ArgumentException("Field name can't be empty!");
            }

            List currList = this.GetList(listUrl);

            ListItemsDataProvider listItemsProvider = new ListItemsDataProvider(this.ClientContext, new System.Collections.Generic.List<string> { fieldName });

            // Passes a row limit of 1 and the single field. The collection is filled only once
            // ExecuteQuery runs on the next line.
            var result = listItemsProvider.GetListItems(currList, camlQuery, 1, null, new[] { fieldName }, true);
            this.ClientContext.ExecuteQuery();
            ListItem firstItem = result.AsEnumerable().FirstOrDefault();

            // The null-conditional operator returns null when the query matched no item.
            return firstItem?.FieldValues[fieldName];
        }
    }
}
