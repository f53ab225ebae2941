/*
 * Evaluates GetValuesForQuery. It runs a CAML query against the resolved list, loading only the
 * named field, and returns that field's value from each matching item as an object array. The
 * array is empty when nothing matches.
 */
using Microsoft.SharePoint.Client;
using zenririx.CSOM.DataProviders;
using System;
using System.Linq;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.Functions.QueryFunctions
{
    /// <summary>
    /// [[@Functions.GetValuesForQuery('List Url from current site', 'Caml query', 'FieldName')]]
    /// </summary>
    [PlaceHolderContextDefinition("GetValuesForQuery('List Url', 'Caml query', 'FieldName')",
        Key = "[[@Functions.GetValuesForQuery('List Url from current site', 'Caml query', 'FieldName')]]",
        ParentContext = typeof(FunctionsPlaceHolderContext))]
    public class FunctionGetValuesForQueryPlaceHolderContext : FunctionGetFieldValuesBasePlaceHolderContext
    {
        public FunctionGetValuesForQueryPlaceHolderContext() { }

        protected override object EvaluateFunction(ExpressionDataSource dataSource, object[] evaluatedArguments)
        {
            // Takes the same three positional string arguments as GetFirstValueForQuery, and
            // likewise checks only the field name for emptiness.
            string listUrl = evaluatedArguments[0] as string;
            string camlQuery = evaluatedArguments[1] as string;
            string fieldName = evaluatedArguments[2] as string;

            if (string.IsNullOrEmpty(fieldName))
            {
                throw new ArgumentException("Field name can't be empty!");
            }

            List currList = this.GetList(listUrl);

            ListItemsDataProvider listItemsProvider = new ListItemsDataProvider(this.ClientContext, new System.Collections.Generic.List<string> { fieldName });
            // Passes null as the row limit where GetFirstValueForQuery passes 1. The items are
            // filled by the ExecuteQuery call that follows.
            var result = listItemsProvider.GetListItems(currList, camlQuery, null, null, new[] { fieldName }, true);
            this.ClientContext.ExecuteQuery();
            // The values keep the order in which the items come back.
            return result.AsEnumerable().Select(x => x.FieldValues[fieldName]).ToArray();
        }
    }
}
