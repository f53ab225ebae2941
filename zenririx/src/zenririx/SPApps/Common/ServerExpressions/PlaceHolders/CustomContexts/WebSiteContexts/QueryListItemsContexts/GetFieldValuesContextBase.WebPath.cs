using System;
using Microsoft.SharePoint.Client;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts.QueryListItemsContexts
{
    public abstract partial class GetFieldValuesContextBase
    {
        /// <summary>
        /// Follows a property path from the context, e.g. "Site.RootWeb" gives the root web of the
        /// site collection. A name the object lacks fails.
        /// </summary>
        protected static object GetWebByPath(ClientContext context, string[] webPath)
        {
            object current = context;
            foreach (var name in webPath)
            {
                var property = current.GetType().GetProperty(name);
                if (property == null)
                {
                    throw new Exception($"\"{string.Join(".", webPath)}\" names no web: {current.GetType().Name} has no {name}.");
                }
                current = property.GetValue(current);
            }
            return current;
        }
    }
}
