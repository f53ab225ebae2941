/*
 * Shared base for the list-query placeholders. Its GetList resolves the first evaluated argument
 * to a list on the current web, or on a web reached through the dotted path in Data. The
 * subclasses then query that list and run ExecuteQuery themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.SharePoint.Client;
using zenririx.CSOM.CAML;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.Functions;
using zenririx.SPApps.Common.ServerUtilities.Helpers;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts.QueryListItemsContexts
{
    public abstract partial class GetFieldValuesContextBase : FunctionV2PlaceHolderContext
    {
        protected const string FieldNameValue = "_FieldNameValue";
        /// <summary>
        /// Example: "3f2504e0-4f89-11d3-9a0c-0305e82c3301" parses as a Guid and is looked up by id.
        /// "/sites/a/Lists/Tasks" contains a slash and is treated as a URL. "Tasks" is looked up by
        /// title. With the Site definitions, Data is "Site.RootWeb" and GetWebByPath receives
        /// ["Site", "RootWeb"].
        /// </summary>
        protected List GetList(object[] evaluatedArguments)
        {
            var web = ClientContext.Web;
            if (this.Data != null)
            {
                string[] webPath = this.Data.ToString().Split('.');
                web = GetWebByPath(ClientContext, webPath) as Web;
            }
            var listIdentifier = evaluatedArguments.First() as string;
            Guid guid;

            if (Guid.TryParse(listIdentifier, out guid))
                return web.Lists.GetById(guid);
            else if (listIdentifier.Contains("/"))
                return web.GetList(listIdentifier);
            else
                return web.Lists.GetByTitle(listIdentifier);
        }
    }
}
