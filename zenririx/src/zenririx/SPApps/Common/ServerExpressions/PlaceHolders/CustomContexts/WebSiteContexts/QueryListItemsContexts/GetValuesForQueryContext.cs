/*
 * Supplies GetValuesForQuery under both Web and Site. It resolves the list through the base
 * GetList, queries up to 500 items for the named field, and returns that field's value from each
 * item as an array, in the order the query returned them.
 */
using Microsoft.SharePoint.Client;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.ServerUtilities.Helpers;
using System.Collections.Generic;
using System.Linq;
using zenririx.CSOM.CAML;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.Functions;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts.QueryListItemsContexts
{
    [PlaceHolderContextDefinition("GetValuesForQuery('ListName or relative Url', 'Caml query', 'FieldName')",
        Key = "[[@Web.GetValuesForQuery('ListName or relative Url', 'Caml query', 'FieldName')]]"
        , ParentContext = typeof(WebPlaceHolderContext))]
    [PlaceHolderContextDefinition("GetValuesForQuery('ListName or relative Url', 'Caml query', 'FieldName')",
        Key = "[[@Site.GetValuesForQuery('ListName or relative Url', 'Caml query', 'FieldName')]]"
        , ParentContext = typeof(SitePlaceHolderContext), Data = "Site.RootWeb")]
    public class GetValuesForQueryContext : GetFieldValuesContextBase
    {
        public GetValuesForQueryContext() { }

        protected override object EvaluateFunction(ExpressionDataSource dataSource, object[] evaluatedArguments)
        {
            string caml = evaluatedArguments[1] as string;
            var fieldName = evaluatedArguments[2] as string;

            // The provider is told the single field to load; the field name is passed through
            // without any check here.
            ListItemsDataProvider dw = new ListItemsDataProvider(ClientContext, new List<string>() { fieldName });
            List list = GetList(evaluatedArguments);
            // 500 is a fixed cap, so matches beyond the first 500 are not returned.
            var items = dw.GetListItems(list, caml, 500);
            ClientContext.ExecuteQuery();
            // Reads the field from each item's FieldValues dictionary and yields one entry per
            // returned item.
            var values = items.AsEnumerable().Select(x => x.FieldValues[fieldName]);
            return values.ToArray();
        }
    }
}
