/*
 * Keeps the ClientContext given to its constructor and exposes it to subclasses. It also exposes
 * the context's Web, which is read anew on each access.
 */
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Sharing;

namespace zenririx.CSOM.TenantProperties
{
    public class TenantPropertiesManager
    {
        private readonly ClientContext context;

        public TenantPropertiesManager(ClientContext context)
        {
            this.context = context;
        }

        protected ClientContext Context
        {
            get
            {
                return this.context;
            }
        }

        protected Web Web
        {
            get
            {
                return this.Context.Web;
            }
        }
    }
}
