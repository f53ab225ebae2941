using Microsoft.Online.SharePoint.TenantAdministration;

namespace zenririx.CSOM
{
    public partial class ScriptCapabilityHandler
    {
        /// <summary>
        /// Reads the site collection's properties through the tenant of the context.
        /// </summary>
        private void LoadSiteProperties()
        {
            var tenant = new Tenant(this.Context);
            this.siteProperties = tenant.GetSitePropertiesByUrl(this.siteUrl, false);
            this.Context.Load(this.siteProperties);
            this.Context.ExecuteQuery();
        }
    }
}
