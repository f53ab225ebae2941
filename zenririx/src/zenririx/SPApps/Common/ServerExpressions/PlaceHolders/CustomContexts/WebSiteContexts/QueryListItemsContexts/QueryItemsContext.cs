/*
 * Supplies QueryList under both Web and Site. It resolves the list, turns the comma-separated view
 * fields into a field list, and queries with the CAML, row limit and view attributes from the
 * arguments. It returns one dictionary per item.
 */
using Microsoft.SharePoint.Client;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.ServerUtilities.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using zenririx.CSOM.CAML;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.Functions;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts.QueryListItemsContexts
{
    [PlaceHolderContextDefinition("QueryList('ListName or relative Url', 'Caml query', MaxRowNumber, 'View Fields', 'Viewattributes')",
        Key = "[[@Web.QueryList('ListName or relative Url', 'Caml query', MaxRowNumber, 'View Fields', 'Viewattributes')]]"
        , ParentContext = typeof(WebPlaceHolderContext), Data = "Web")]
    [PlaceHolderContextDefinition("QueryList('ListName or relative Url', 'Caml query', MaxRowNumber, 'View Fields', 'Viewattributes')",
        Key = "[[@Site.QueryList('ListName or relative Url', 'Caml query', MaxRowNumber, 'View Fields', 'Viewattributes')]]"
        , ParentContext = typeof(SitePlaceHolderContext), Data = "Site.RootWeb")]
    public class QueryItemsContext : GetFieldValuesContextBase
    {
        public QueryItemsContext() { }

        protected override object EvaluateFunction(ExpressionDataSource dataSource, object[] evaluatedArguments)
        {
            var list = GetList(evaluatedArguments);
            // Convert.ToString turns a null argument into an empty string, so the check below
            // covers both null and empty.
            var fieldNametrEx = Convert.ToString(evaluatedArguments[3]);
            List<string> fieldNamesF;
            if (string.IsNullOrEmpty(fieldNametrEx))
            {
                // Under test evaluation, an empty field list is rejected. Otherwise null is handed
                // to the provider as the field list.
                if(dataSource.TestEvaluation) throw new ArgumentException("You have to to add exact list of feilds to you funciton call");
                fieldNamesF = null;
            }
            else
            {
               // Example: "Title, ,Status" becomes ["Title", "Status"]. A value such as "," leaves
               // nothing, so ID is added in that case to keep at least one field.
               fieldNamesF = fieldNametrEx.Split(',').Select(x => x.Trim()).Where(x => x != "").ToList();
                if (fieldNamesF.Count == 0)
                    fieldNamesF.Add(ExpressionsExecutionConstants.ID);

            }

            ListItemsDataProvider dw = new ListItemsDataProvider(ClientContext, fieldNamesF);
            int rowLimit = 1000;
            // The row limit is read from the third argument's text; the fourth argument is the
            // view fields and the fifth the view attributes.
            int.TryParse(evaluatedArguments[2].ToString(), out rowLimit);
            var items = dw.GetListItems(list, evaluatedArguments[1] as string, rowLimit, evaluatedArguments[4] as string);
            ClientContext.ExecuteQuery();



            // ToArray converts every item before returning, after ExecuteQuery has filled the
            // collection.
            return items.AsEnumerable().Select(x => x.ToDictionary()).ToArray();
        }
    }
}
