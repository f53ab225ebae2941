/*
 * Evaluates QueryList. It takes a list URL and a CAML query, requires the query to contain a Where
 * element, loads the matching items and returns each item's FieldValues dictionary in an array.
 */
using System;
using System.Linq;
using Microsoft.SharePoint.Client;
using zenririx.CSOM.DataProviders;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.Functions.QueryFunctions
{
    /// <summary>
    /// [[@Functions.QueryList('List Url from current site', 'Caml query')]]
    /// </summary>
    [PlaceHolderContextDefinition("QueryList('List Url', 'Caml query')",
        Key = "[[@Functions.QueryList('List Url from current site', 'Caml query')]]",
        ParentContext = typeof(FunctionsPlaceHolderContext))]
    public class FunctionQueryItemsPlaceHolderContext : FunctionGetFieldValuesBasePlaceHolderContext
    {
        public FunctionQueryItemsPlaceHolderContext() { }

        protected override object EvaluateFunction(ExpressionDataSource dataSource, object[] evaluatedArguments)
        {
            string listUrl = evaluatedArguments[0] as string;
            string camlQuery = evaluatedArguments[1] as string;

            // A case-insensitive search for "<Where" rejects a null or empty query, or one without
            // a filter, before any server call.
            if (string.IsNullOrEmpty(camlQuery) || -1 == camlQuery.IndexOf("<Where", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid query string!");
            }

            List currList = this.GetList(listUrl);

            // Passes null instead of a field list, unlike the single-field query functions.
            ListItemsDataProvider listItemsProvider = new ListItemsDataProvider(this.ClientContext, null);

            var result = listItemsProvider.GetListItems(currList, camlQuery, null, null, null, true);
            this.ClientContext.ExecuteQuery();
            // Each array element is one item's FieldValues dictionary, in the order the items come
            // back.
            return result.AsEnumerable().Select(x => x.FieldValues).ToArray();
        }
    }
}
