/*
 * Declares the "Web" context under the custom placeholders root; WebPlaceHolderProperties names it
 * as parent of the web property placeholders.
 */
using Microsoft.SharePoint.Client;
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts
{
    [PlaceHolderContextDefinition("Web", ParentContext = typeof(CustomPlaceHoldersRootContext))]
    public class WebPlaceHolderContext : PlaceHolderContext
    {
        public WebPlaceHolderContext() : base()
        {
        }
    }
}
