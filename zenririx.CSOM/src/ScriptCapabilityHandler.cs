using Microsoft.SharePoint.Client;
using Microsoft.Online.SharePoint.TenantAdministration;

namespace zenririx.CSOM
{
    public partial class ScriptCapabilityHandler
    {
        private ClientContext Context;
        private SiteProperties siteProperties;

        private string siteUrl;

        /// <param name="ctx">The Client Context of either SharePoint Tenant or specific SPSite</param>
        /// <param name="siteUrl">The URL of the SPSite in question</param>
        public ScriptCapabilityHandler(ClientContext ctx, string siteUrl)
        {
            this.Context = ctx;

            // The trailing slash is removed so URL comparisons do not depend on it; null becomes
            // empty.
            this.siteUrl = string.IsNullOrEmpty(siteUrl) ? string.Empty : siteUrl.TrimEnd('/');

        }
        public bool IsScriptCapabilityDisabled()
        {
            // Site properties are loaded on first use only and then reused.
            if (this.siteProperties == null)
                this.LoadSiteProperties();

            // Any state other than Disabled counts as script capability being off, so an unknown
            // state is treated as disabled.
            return this.siteProperties.DenyAddAndCustomizePages != DenyAddAndCustomizePagesStatus.Disabled;
        }

    }
}
