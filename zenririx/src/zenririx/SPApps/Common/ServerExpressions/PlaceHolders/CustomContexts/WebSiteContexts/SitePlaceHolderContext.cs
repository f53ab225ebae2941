/*
 * Has no members. It registers the Site node under the root placeholder context, the parent of
 * Site.* functions such as QueryList.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerUtilities.Helpers;
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts
{

    [PlaceHolderContextDefinition("Site", ParentContext = typeof(CustomPlaceHoldersRootContext))]
    public class SitePlaceHolderContext : PlaceHolderContext
    {
        public SitePlaceHolderContext()
        {
        }
    }
}
