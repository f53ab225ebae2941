using System;
using System.Linq.Expressions;
using Microsoft.SharePoint.Client;

namespace zenririx.CSOM.DataProviders
{
    // Written from its caller (019's LoopListManager: a loop names its list by URL, title or id).
    public partial class ListDataProvider
    {
        /// <summary>
        /// Loads the list named by its id (a Guid), its URL (absolute, server-relative, or relative to the web
        /// such as "Lists/Tasks") or its title, with the given properties.
        /// </summary>
        public List LoadByIdOrTitle(string listIdentifier, params Expression<Func<List, object>>[] retrievals)
        {
            List list;
            if (Guid.TryParse(listIdentifier, out Guid listId))
            {
                list = GetById(listId);
            }
            else if (listIdentifier.Contains("/"))
            {
                string url = listIdentifier;
                if (!url.StartsWith("/") && !url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    Context.Load(Context.Web, w => w.ServerRelativeUrl);
                    Context.ExecuteQuery();
                    url = Context.Web.ServerRelativeUrl.TrimEnd('/') + "/" + url;
                }
                list = GetByUrl(url);
            }
            else
            {
                list = GetByTitle(listIdentifier);
            }
            Context.Load(list, retrievals);
            Context.ExecuteQuery();
            return list;
        }
    }
}
