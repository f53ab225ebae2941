/*
 * Supplies GetFirstValueForQuery under both Web and Site. It checks the field name, resolves the
 * list through the base GetList, and queries at most one item carrying only that field. It returns
 * the field's value, or null when nothing matches.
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
    [PlaceHolderContextDefinition("GetFirstValueForQuery('ListName or relative Url', 'Caml query', 'FieldName')",
        Key = "[[@Web.GetFirstValueForQuery('ListName or relative Url', 'Caml query', 'FieldName')]]"
        , ParentContext = typeof(WebPlaceHolderContext))]
    [PlaceHolderContextDefinition("GetFirstValueForQuery('ListName or relative Url', 'Caml query', 'FieldName')",
        Key = "[[@Site.GetFirstValueForQuery('ListName or relative Url', 'Caml query', 'FieldName')]]"
        , ParentContext = typeof(SitePlaceHolderContext), Data = "Site.RootWeb")]
    public class GetFirstValueForQueryContext : GetFieldValuesContextBase
    {
        public GetFirstValueForQueryContext() { }

        protected override object EvaluateFunction(ExpressionDataSource dataSource, object[] evaluatedArguments)
        {
            string caml = evaluatedArguments[1] as string;
            var fieldName = evaluatedArguments[2] as string;
            // Checked before any list lookup or server request, so an empty field name fails
            // without a round trip.
            if (string.IsNullOrEmpty(fieldName))
            {
                throw new ArgumentException($"GetFirstValueForQuery['{fieldName}'] - 3th parameter in GetFirstValueForQuery must be an name of a field. (check if field exists in the context web, interal and public field names)");
            }
            List list = GetList(evaluatedArguments);
            ListItemsDataProvider dw = new ListItemsDataProvider(ClientContext, new List<string>() { fieldName });
            // A row limit of 1 and a view-field list holding only the requested field keep the
            // response to one value.
            var items = dw.GetListItems(list, caml, 1, null, new[] { fieldName });
            // The request is only sent here; items is not filled before this call.
            ClientContext.ExecuteQuery();
            var first = items.AsEnumerable().FirstOrDefault();
            // Null when the query matched no item.
            return first?.FieldValues[fieldName];
        }
    }
}
