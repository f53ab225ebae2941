/*
 * Declares the "List" placeholder context under the custom placeholders root as a node with no
 * logic of its own, without setting AcceleratorsToUseIn in its attribute.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.CamlQuery.CAML;
using zenririx.SPApps.Common.CamlQuery.Common;
using zenririx.SPApps.Common.CamlQuery.Filters;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts
{
    [PlaceHolderContextDefinition("List", ParentContext = typeof(CustomPlaceHoldersRootContext))]
    public class ListPlaceHolderContext : PlaceHolderContext
    {
        public ListPlaceHolderContext()
        {
        }
    }
}
