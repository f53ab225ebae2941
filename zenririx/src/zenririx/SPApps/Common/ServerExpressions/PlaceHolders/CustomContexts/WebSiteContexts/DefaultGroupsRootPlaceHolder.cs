/*
 * Declares the "DefaultGroups" node under the site context as the parent of the default-group
 * placeholders, with no logic of its own.
 */
using Microsoft.SharePoint.Client;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts
{
    [PlaceHolderContextDefinition("DefaultGroups", ParentContext = typeof(SitePlaceHolderContext))]
    public class DefaultGroupsRootPlaceHolder : PlaceHolderContext
    {
        public DefaultGroupsRootPlaceHolder()
        {
        }
    }
}
