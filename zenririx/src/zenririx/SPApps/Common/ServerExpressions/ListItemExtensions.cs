using System.Collections.Generic;
using Microsoft.SharePoint.Client;

namespace zenririx.SPApps.Common.ServerExpressions
{
    /// <summary>
    /// Flattens query results for expressions, so they no longer depend on the client context.
    /// </summary>
    public static class ListItemExtensions
    {
        /// <summary>
        /// A copy of the item's loaded field values, keyed by internal name.
        /// </summary>
        public static Dictionary<string, object> ToDictionary(this ListItem item)
        {
            return new Dictionary<string, object>(item.FieldValues);
        }
    }
}
