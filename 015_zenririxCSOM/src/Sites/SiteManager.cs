using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using Microsoft.Online.SharePoint.TenantAdministration;
using OfficeDevPnP.Core.Utilities;

namespace zenririx.CSOM.Sites
{
    /// <summary>
    /// Wraps the context it is given and runs its site operations against that context.
    /// </summary>
    public class SiteManager
    {
        private readonly ClientContext context;

        public SiteManager(ClientContext context)
        {
            this.context = context;
        }
    }
}
